/*
 * Collects viscosity results from the last day on every instrument and sorts them into a near-40
 * and a near-100 degree group. Both groups go to VIHelper.FindMatches, which builds the viscosity
 * index table. The build runs on a BackgroundWorker, started on each settings load, when matching
 * is enabled and when the invalid-sample option changes. Its result replaces AllMatches only while
 * matching is still enabled. The VI options are read from settings on load, and written back and
 * saved whenever the view changes one of them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Database;
using FlowHubCommon;
using FlowHubCommon.Models;
using Cannonlog;
using NetCoreUtils.Bindable;

namespace FlowHubGUI.ViewModel;

public class VMVIMatch
{
    /// <summary>
    /// A single worker, so at most one build runs at a time; requests made while it is busy are
    /// dropped, not queued.
    /// </summary>
    private readonly BackgroundWorker buildMatches_backgroundWorker;

    private readonly SettingsFile settingsFile;
    private readonly VMInstruments vMInstruments;

    /// <summary>
    /// Assigned on each settings load. The Update methods change and save this same object, and
    /// BuildMatchLists passes it to VIHelper.
    /// </summary>
    private Settings settings;

    public Bindable<List<VIModel>> AllMatches { get; set; } = new(new List<VIModel>());

    public Bindable<bool> IncludeInvalid { get; set; } = new(false);
    public ObservableCollection<InstrumentConnection> Instruments { get; set; } = new();
    public Bindable<bool> IsEnabled { get; set; } = new(false);
    /// <summary>
    /// 1 while matching is enabled and 0.2 while disabled, to dim the options.
    /// </summary>
    public Bindable<double> OpacityOfOptions { get; set; } = new(1);
    public Bindable<double> RequestedTemp { get; } = new(0);


    public Bindable<string> VIFileName { get; } = new("");

    public VIHelper VIHelper { get; set; } = new();

    public ObservableCollection<Column> VIMatchColumnHeaders { get; set; } = new()
    {
        new Column { DataField = "SampleName", Header = "SampleName" },
        new Column { DataField = "ViscAt40", Header = "ViscAt40" },
        new Column { DataField = "ViscAt100", Header = "ViscAt100" },
        new Column { DataField = "RequestedTemp", Header = "RequestedTemp" },
        new Column { DataField = "ViscAtRequested", Header = "ViscAtRequested" },
        new Column { DataField = "ViscosityIndex", Header = "ViscosityIndex" },
    };

    public VMVIMatch(VMInstruments vMInstruments, SettingsFile settingsFile)
    {
        this.vMInstruments = vMInstruments;
        this.settingsFile = settingsFile;

        buildMatches_backgroundWorker = new BackgroundWorker();
        buildMatches_backgroundWorker.DoWork += BuildMatches_BackgroundWorker_DoWork;

        // Both handlers run on every settings load: one copies the options and connections, the
        // other starts a rebuild.
        settingsFile.SubscribeToOnLoadSettings(x => UpdateInstruments(x));
        settingsFile.SubscribeToOnLoadSettings(x => BuildMatchListsInBackground());

        settingsFile.LoadSettings();
    }

    /// <summary>
    /// Reads one instrument's samples completed in the last 24 hours (UTC) and sorts them into two
    /// lists. It skips check standards, invalid samples unless includeInvalid is set, and any
    /// viscosity below 2. Targets from 90 to 110 go to matching100 and targets from 30 to 50 go to
    /// matching40. For example, a 40 degree sample with viscosity 32.1 lands in matching40, while a
    /// 60 degree target goes in neither. A failed connection or no recent records leaves both lists
    /// empty.
    /// </summary>
    public static void FindMatchesPerInstrument(InstrumentConnection instrument, bool includeInvalid,
        out List<SamplesToMatch> matching40,
        out List<SamplesToMatch> matching100)
    {
        matching40 = new List<SamplesToMatch>();
        matching100 = new List<SamplesToMatch>();

        var database = DatabaseFactory.Create<UltraVisSample>();

        var success = database.Connect(instrument.DatabaseName, instrument.IpAddress);
        if (!success)
        {
            Log.Error("Could not connect to the database with name: " + instrument.DatabaseName + " ip: " +
                      instrument.IpAddress);
            return;
        }

        var timeCutoff = DateTime.UtcNow.AddDays(-1);

        var records = database.GetQueryable().Where(x => x.TimeCompleted > timeCutoff);
        if (records is null || !records.Any())
        {
            Log.Info("No samples retrieved from " + instrument.IpAddress);
            return;
        }

        records = records.OrderByDescending(x => x.TimeCompleted);
        foreach (var sample in records)
        {
            if (sample.TimeCompleted < timeCutoff)
            {
                continue;
            }

            if (sample.IsCheckStandard)
            {
                continue;
            }

            if (!includeInvalid)
            {
                if (!sample.IsValid)
                {
                    continue;
                }
            }

            if (sample.TempTarget is >= 90 and <= 110 && sample.Viscosity >= 2)
            {
                // The viscosity passes through SignificantDigits.Round with 4, and the Id is
                // stored as a string.
                matching100.Add(new SamplesToMatch
                {
                    SampleName = sample.Name,
                    Temperature = sample.TempTarget,
                    Viscosity = SignificantDigits.Round(sample.Viscosity, 4),
                    Id = sample.Id.ToString(),
                    TimeCompleted = sample.TimeCompleted
                });
            }
            else
            {
                if (sample.TempTarget is >= 30 and <= 50 && sample.Viscosity >= 2)
                {
                    matching40.Add(new SamplesToMatch
                    {
                        SampleName = sample.Name,
                        Temperature = sample.TempTarget,
                        Viscosity = SignificantDigits.Round(sample.Viscosity, 4),
                        Id = sample.Id.ToString(),
                        TimeCompleted = sample.TimeCompleted
                    });
                }
            }
        }
    }

    /// <summary>
    /// Gathers both temperature groups across vMInstruments.Instruments, asks VIHelper.FindMatches
    /// to pair them, then reverses the order. When disabled, it dims the options and returns an
    /// empty list without touching any database. An instrument that throws is logged and skipped so
    /// the others still contribute, but a null entry ends the build with an empty list.
    /// </summary>
    public List<VIModel> BuildMatchLists()
    {
        if (!IsEnabled.Unboxed)
        {
            OpacityOfOptions.Unboxed = 0.2;
            Log.Info("VI Matching is disabled");
            return new List<VIModel>();
        }

        Log.Info("Building Matches!");
        List<SamplesToMatch> m40 = new();
        List<SamplesToMatch> m100 = new();
        for (var i = 0; i < vMInstruments.Instruments.Count; i++)
        {
            var instrumentToUse = vMInstruments.Instruments[i];

            if (instrumentToUse is null)
            {
                Log.Error("Selected instrument does not exist in list of instruments");
                return new List<VIModel>();
            }

            try
            {
                FindMatchesPerInstrument(instrumentToUse, IncludeInvalid.Unboxed, out var tempM40, out var tempM100);

                m40.AddRange(tempM40);
                m100.AddRange(tempM100);
            }
            catch (Exception err)
            {
                Log.Error(
                    @$"Could not connect to the database with name: {instrumentToUse.DatabaseName} ip: {instrumentToUse.IpAddress}
{err}");
            }
        }

        return VIHelper.FindMatches(m100, m40, false, settings, out _).AsEnumerable().Reverse().ToList();
    }

    /// <summary>
    /// Returns at once while a build is already running.
    /// </summary>
    public void BuildMatchListsInBackground()
    {
        if (buildMatches_backgroundWorker.IsBusy)
        {
            return;
        }

        buildMatches_backgroundWorker.RunWorkerAsync();
    }

    /// <summary>
    /// Enabling starts a rebuild and disabling clears the matches; the choice is saved either way.
    /// </summary>
    public void UpdateIsEnabled()
    {
        if (IsEnabled.Unboxed)
        {
            OpacityOfOptions.Unboxed = 1;
            BuildMatchListsInBackground();
        }
        else
        {
            AllMatches.Unboxed = new List<VIModel>();
            OpacityOfOptions.Unboxed = 0.2;
        }

        settings.VISettings.IsEnabled = IsEnabled.Unboxed;
        settingsFile.SaveSettings(settings);
    }

    /// <summary>
    /// Only saves the value; no rebuild is started.
    /// </summary>
    public void UpdateRequestedTemp()
    {
        settings.VISettings.RequestedTemp = RequestedTemp.Unboxed;
        settingsFile.SaveSettings(settings);
    }

    /// <summary>
    /// Rebuilds because this option changes which samples FindMatchesPerInstrument keeps.
    /// </summary>
    public void UpdateUseInvalid()
    {
        settings.VISettings.IncludeInvalidSamples = IncludeInvalid.Unboxed;
        settingsFile.SaveSettings(settings);
        BuildMatchListsInBackground();
    }

    public void UpdateVIFileName()
    {
        settings.VISettings.VIFileName = VIFileName.Unboxed;
        settingsFile.SaveSettings(settings);
    }

    /// <summary>
    /// Runs on the worker thread. IsEnabled is checked again after the build, so a result that
    /// finishes after matching was turned off does not replace the list UpdateIsEnabled cleared.
    /// </summary>
    private void BuildMatches_BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        var tempMatches = BuildMatchLists();
        if (IsEnabled.Unboxed)
        {
            AllMatches.Unboxed = tempMatches;
        }
    }

    /// <summary>
    /// Copies the saved VI options into the bindables and keeps the settings object for later
    /// saves, then replaces Instruments with the configured connections.
    /// </summary>
    private void UpdateInstruments(Settings settings)
    {
        RequestedTemp.Unboxed = settings.VISettings.RequestedTemp;
        VIFileName.Unboxed = settings.VISettings.VIFileName;
        IsEnabled.Unboxed = settings.VISettings.IsEnabled;
        IncludeInvalid.Unboxed = settings.VISettings.IncludeInvalidSamples;

        Log.Info("Updating Instruments");
        this.settings = settings;

        Instruments.Clear();

        foreach (var tempInstrument in this.settings.InstrumentConnections)
        {
            Instruments.Add(tempInstrument);
        }
    }
}
