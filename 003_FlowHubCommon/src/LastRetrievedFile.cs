/*
 * Reads and writes the per-instrument record of last retrieval times as one indented JSON file at
 * the path given to the constructor. Each call covers the whole file. Errors are logged and become
 * a null load result or a false save result instead of propagating.
 */
using Cannonlog;
using FlowHubCommon.Models;
using System.Text.Json;

namespace FlowHubCommon;
public class LastRetrievedFile
{
    private readonly string fullFilePath;
    public LastRetrievedFile(string fullFilePath)
    {
        this.fullFilePath = fullFilePath;
    }

    public LastRetrieved? LoadLastRetrieved()
    {
        Log.Info($"Attempting to load last retrieved file...");

        try
        {
            if (!File.Exists(fullFilePath))
            {
                Log.Error($"'{fullFilePath}' does not exist or has inadequate permissions.");
                // A missing file gives an empty record, unlike the null returned when reading or
                // deserializing throws. Callers can therefore tell a first run from an unreadable
                // file.
                return new LastRetrieved();
            }

            string fileContent = File.ReadAllText(fullFilePath);

            LastRetrieved? lastRetrieved = JsonSerializer.Deserialize<LastRetrieved>(fileContent);
            Log.Info($"Successfully loaded last retrieved file.");
            return lastRetrieved;
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to load last retrieved file.\n{ex.Message}");
            return null;
        }
    }

    public bool SaveLastRetrieved(LastRetrieved lastRetrieved)
    {
        Log.Info($"Attempting to save last retrieved file...");
        try
        {
            JsonSerializerOptions options = new() { WriteIndented = true };
            string json = JsonSerializer.Serialize(lastRetrieved, options);
            // The whole file is overwritten; nothing already on disk is merged in.
            File.WriteAllText(fullFilePath, json);
            Log.Info($"Successfully saved last retrieved file.");
            return true;
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to save last retrieved file.\n{ex.Message}");
            return false;
        }        
    }
}
