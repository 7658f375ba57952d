/*
 * Loads the settings JSON file and hands the result to subscribers through an event instead of
 * returning it, and writes settings back as indented JSON. Subscribers must be attached through
 * SubscribeToOnLoadSettings before LoadSettings runs, or the loaded value reaches no one. On a
 * missing file or a file that can't be read, subscribers receive freshly constructed default
 * settings; an exception a subscriber throws on loaded settings goes on to the caller.
 */
using Cannonlog;
using FlowHubCommon.Models;
using System.Text.Json;

namespace FlowHubCommon;
public class SettingsFile
{
    private readonly string fullFilePath;
    public event Action<Settings>? OnLoadSettings;
    public SettingsFile(string fullFilePath)
    {
        this.fullFilePath = fullFilePath;
    }

    public void LoadSettings()
    {
        Log.Info($"Attempting to load settings file...");
        bool subscribersCalled = false;
        try
        {
            if (!File.Exists(fullFilePath))
            {
                Log.Error($"'{fullFilePath}' does not exist or has inadequate permissions.");
                if (OnLoadSettings != null)
                {
                    OnLoadSettings(new Settings());
                }
                return;
            }

            string fileContent = File.ReadAllText(fullFilePath);

            Settings? recoveredSettings = JsonSerializer.Deserialize<Settings>(fileContent);
            Log.Info($"Successfully loaded settings file.");

            Log.Info($"Calling OnLoadSettings.");
            subscribersCalled = true;
            if (OnLoadSettings != null)
            {
                OnLoadSettings(recoveredSettings);
            }

            

        }
        catch (Exception ex) when (!subscribersCalled)
        {
            Log.Error($"Failed to load configuration file.\n{ex.Message}");
            if (OnLoadSettings != null)
            {
                OnLoadSettings(new Settings());
            }
        }
    }

    public bool SaveSettings(Settings settings)
    {
        Log.Info($"Attempting to save settings file...");
        try
        {
            JsonSerializerOptions options = new() { WriteIndented = true };
            string json = JsonSerializer.Serialize(settings, options);
            File.WriteAllText(fullFilePath, json);
            Log.Info($"Successfully saved settings file.");
            return true;
        }
        catch(Exception ex)
        {
            Log.Error($"Failed to save settings file.\n{ex.Message}");
            return false;
        }
    }

    public void SubscribeToOnLoadSettings(Action<Settings> subscription)
    {
        // Subscriptions add up. Adding the same delegate twice makes it run twice for each load.
        OnLoadSettings += subscription;
    }
}
