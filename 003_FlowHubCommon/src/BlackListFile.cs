/*
 * Keeps the ids of already-processed samples in one JSON file whose path is fixed at construction.
 * Loading and saving are separate calls, and each reads or writes the whole file. Both catch every
 * exception and log it, then report failure as a null result or false instead of throwing. Saving
 * first drops entries older than thirty days, so each written file holds only the last month of
 * ids.
 */
using Cannonlog;
using FlowHubCommon.Models;
using System.Text.Json;

namespace FlowHubCommon;
public class BlackListFile
{
    private readonly string fullFilePath;
    public BlackListFile(string fullFilePath)
    {
        this.fullFilePath = fullFilePath;
    }

    public BlackList? LoadBlackList()
    {
        Log.Info($"Attempting to load blacklist file...");

        try
        {
            if (!File.Exists(fullFilePath))
            {
                Log.Error($"'{fullFilePath}' does not exist or has inadequate permissions.");
                // A missing file gives an empty list, so a first run starts with nothing
                // blacklisted. Null is returned only when reading or parsing throws.
                return new BlackList();
            }

            string fileContent = File.ReadAllText(fullFilePath);

            BlackList? ourBlackList = JsonSerializer.Deserialize<BlackList>(fileContent);
            Log.Info($"Successfully loaded blacklist file.");
            return ourBlackList;
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to load blacklist file.\n{ex.Message}");
            return null;
        }
    }

    public bool SaveBlackList(BlackList blackList)
    {
        Log.Info($"Number of items BlackListed: {blackList.BlackListEntries.Count}");
        
        Log.Info($"Attempting to save BlackList file...");
        try
        {
            JsonSerializerOptions options = new() { WriteIndented = true };
            // This changes the caller's list in place. An entry added thirty-one days ago is
            // dropped and one added twenty-nine days ago stays. The count logged above is taken
            // before this pruning.
            blackList.BlackListEntries.RemoveAll(x => x.DateAdded < DateTime.Now.AddDays(-30));
            string json = JsonSerializer.Serialize(blackList, options);
            File.WriteAllText(fullFilePath, json);

            Log.Info($"Successfully saved BlackList file.");
            return true;
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to save BlackList file.\n{ex.Message}");
            return false;
        }
    }
}
