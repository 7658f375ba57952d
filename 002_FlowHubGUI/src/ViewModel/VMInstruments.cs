/*
 * Keeps an observable copy of the saved instrument connections for the views and applies add, edit
 * and remove requests to the loaded settings. Each change is saved through SettingsFile and, on
 * success, the file is reloaded, so the bound list mirrors what was saved. Edits address entries
 * by index into the settings list, which matches Instruments because both are filled in the same
 * order. The last retrieval date lives in a separate JSON file and is changed there.
 */
using System;
using System.Collections.ObjectModel;
using FlowHubCommon;
using FlowHubCommon.Models;
using Cannonlog;
using NetCoreUtils.Bindable;
using System.IO;
using FlowHubCommon.Instrument;
using System.Windows;
using System.Linq;

namespace FlowHubGUI.ViewModel;

public class VMInstruments : ObservableObject
{
    public enum ActionType { Add, Edit }

    private readonly SettingsFile settingsFile;

    /// <summary>
    /// Set only by UpdateInstruments; the LoadSettings call at the end of the constructor is what
    /// first fills it.
    /// </summary>
    private Settings settings;

    public Bindable<ActionType> Action { get; } = new Bindable<ActionType>(ActionType.Add);

    public Bindable<InstrumentConnection> ActiveInstrument { get; } = new Bindable<InstrumentConnection>(new InstrumentConnection());

    public Bindable<Visibility> DateTimeSelectorVisibility { get; } = new Bindable<Visibility>(Visibility.Hidden);

    public Bindable<DateTime> InitialDateTime { get; } = new Bindable<DateTime>(DateTime.Now);

    public Bindable<string> ModifyInstrumentsError { get; } = new Bindable<string>("");

    public Bindable<Visibility> PopupVisibility { get; } = new Bindable<Visibility>(Visibility.Hidden);

    /// <summary>
    /// Starts at -1, which every index check below rejects, so actions with nothing selected return
    /// false.
    /// </summary>
    public Bindable<int> SelectedInstrumentIndex { get; } = new Bindable<int>(-1);

    public VMInstruments(SettingsFile settingsFile)
    {
        Instruments = new ObservableCollection<InstrumentConnection>();

        this.settingsFile = settingsFile;
        // Subscribing before the first LoadSettings call lets that load fill Instruments.
        this.settingsFile.SubscribeToOnLoadSettings(x=>UpdateInstruments(x));

        InstrumentTypeList = new ObservableCollection<InstrumentTypes>();
        InitializeIntrumentTypes();

        this.settingsFile.LoadSettings();
    }

    public ObservableCollection<InstrumentConnection> Instruments { get; set; }
    public ObservableCollection<InstrumentTypes> InstrumentTypeList { get; set; }

    public bool AddInstrument(InstrumentConnection instrument)
    {
        // The storage name is always derived from the type and overwrites whatever the caller set;
        // an unlisted type throws here before the list changes.
        instrument.DatabaseName = GetDatabaseName(instrument.InstrumentType);
        settings.InstrumentConnections.Add(instrument);

        return SaveAndReloadInstruments();
    }

    public bool ChangeLastRetrievedDate(int index, DateTime dateTime)
    {
        if (index < 0 || index >= settings.InstrumentConnections.Count)
        {
            return false;
        }

        var filePath = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DaldaTec", "FlowHub", "LastRetrieved.json");
        var lastRetrievedFile = new LastRetrievedFile(filePath);
        var lastRetrieved = lastRetrievedFile.LoadLastRetrieved();
        if (lastRetrieved == null)
        {
            Log.Error($"Error loading last retrieved file at {filePath}.");
            return false;
        }

        var selectedInstrument = settings.InstrumentConnections[index];
        // An entry matches only when both type and name agree; if several match, only the first
        // gets the new date.
        if (!lastRetrieved.LastRetrievedList.Any(x => x.InstrumentType == selectedInstrument.InstrumentType && x.Name == selectedInstrument.Name))
        {
            Log.Error($"Could not find {selectedInstrument.InstrumentType} : {selectedInstrument.Name} in last retrieved file.");
            return false;
        }
        lastRetrieved.LastRetrievedList.First(x => x.InstrumentType == selectedInstrument.InstrumentType && x.Name == selectedInstrument.Name).DateTime = dateTime;

        // Only the last-retrieved file is saved; settings and Instruments are untouched, so no
        // reload follows.
        if(!lastRetrievedFile.SaveLastRetrieved(lastRetrieved))
        {
            Log.Error($"Error saving last retrieved file at {filePath}");
            return false;
        }

        return true;
    }

    public bool EditInstrument(int index, InstrumentConnection instrument)
    {
        if (index < 0 || index >= settings.InstrumentConnections.Count)
        {
            return false;
        }

        instrument.DatabaseName = GetDatabaseName(instrument.InstrumentType);
        settings.InstrumentConnections[index] = instrument;

        return SaveAndReloadInstruments();
    }

    public bool RemoveInstrument(int index)
    {
        if (index < 0 || index >= settings.InstrumentConnections.Count)
        {
            return false;
        }

        settings.InstrumentConnections.RemoveAt(index);

        return SaveAndReloadInstruments();
    }

    public bool TestInstrument(int index)
    {
        if (index < 0 || index >= settings.InstrumentConnections.Count)
        {
            return false;
        }

        var instrumentConnection = settings.InstrumentConnections[index];
        // The result is whatever TestConnection reports; nothing is saved.
        var instrument = InstrumentFactory.Create(instrumentConnection);

        return instrument.TestConnection();
    }

    private static string GetDatabaseName(InstrumentTypes instrumentType)
    {
        switch (instrumentType)
        {
            case InstrumentTypes.UltraVis:
                return "ultravis";
            // BeckmanCoulter and Cytoflex both map to "samples.json".
            case InstrumentTypes.BeckmanCoulter:
                return "samples.json";
            case InstrumentTypes.CAV5:
                return "CAV5";
            case InstrumentTypes.Cytoflex:
                return "samples.json";
            default:
                throw new ArgumentOutOfRangeException(nameof(instrumentType));
        }
    }

    private void InitializeIntrumentTypes()
    {
        // Only UltraVis is added, so it is the one type this list offers.
        InstrumentTypeList.Add(InstrumentTypes.UltraVis);
    }

    private bool SaveAndReloadInstruments()
    {
        var success = settingsFile.SaveSettings(settings);
        if (success)
        {
            // Reloading raises the load callback, which swaps in the freshly read settings and
            // rebuilds Instruments.
            settingsFile.LoadSettings();
        }
        else
        {
            // The change stays in memory, so Instruments is rebuilt from it to keep the indices
            // in step.
            UpdateInstruments(settings);
        }

        return success;
    }

    private void UpdateInstruments(Settings settings)
    {
        this.settings = settings;

        // Refilling the existing collection rather than assigning a new one lets bound views see
        // the change through collection notifications.
        Instruments.Clear();
        foreach (var instrument in this.settings.InstrumentConnections)
        {
            Instruments.Add(instrument);
        }
    }
}
