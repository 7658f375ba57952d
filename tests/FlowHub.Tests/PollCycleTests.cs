using FlowHubCommon;
using FlowHubCommon.Models;
using ResultsRetrieval;
using static FlowHubCommon.Models.DataField;

namespace FlowHub.Tests;

/// <summary>
/// Joins the WorkingFolder collection, which runs none of its tests beside another, since each test
/// moves the process's current directory.
/// </summary>
[Collection(nameof(WorkingFolder))]
public class PollCycleTests
{
    /// <summary>
    /// On Linux this Windows path is a single file name inside the temporary working folder;
    /// settings are saved here for Run to load.
    /// </summary>
    private const string SettingsPath = @"c:\ProgramData\DaldaTec\FlowHub\Settings.json";

    private static Settings UltraVisSettings(List<DataField> fields, string fileName)
    {
        Settings settings = new();
        settings.InstrumentConnections.Add(new InstrumentConnection { Name = "Lab 1", InstrumentType = InstrumentTypes.UltraVis, DatabaseName = "ultravis", IpAddress = "127.0.0.1" });
        // First throws unless a new Settings already holds an UltraVis schema, which this helper
        // then edits in place.
        InstrumentDataFields schema = settings.DataSchemas.First(x => x.InstrumentType == InstrumentTypes.UltraVis);
        schema.DataFields = fields;
        schema.NetworkFileName = fileName;
        schema.ShowHeaders = true;
        schema.Delimiter = ";";
        return settings;
    }

    /// <summary>
    /// The two dollar signs keep single braces as JSON and make double braces interpolate;
    /// bool.ToString gives True or False, so ToLower turns it into a JSON literal.
    /// </summary>
    private static string Sample(string id, string name, double viscosity, double effluxTime, double tempTarget, bool isValid, string completed) =>
        $$"""{ "_id" : { "$oid" : "{{id}}" }, "Name" : "{{name}}", "Viscosity" : {{viscosity}}, "EffluxTime" : {{effluxTime}}, "TempTarget" : {{tempTarget}}, "IsValid" : {{isValid.ToString().ToLower()}}, "Tray" : 3, "BulbUsed" : 2, "InstrumentSerialNumber" : "SN7", "TimeCompleted" : { "$date" : "{{completed}}" } }""";

    [Fact]
    public void RunWritesEachNewSampleOnceInTheSchemaFormat()
    {
        using WorkingFolder folder = new();
        folder.WriteCollection("127.0.0.1", "ultravis", "samples",
            Sample("65f000000000000000000001", "Oil A", 73.3, 412.345, 40, true, "2026-12-01T10:00:00Z"),
            Sample("65f000000000000000000002", "Oil B", 8.857, 0.0123456, 100, false, "2026-12-02T10:00:00Z"));
        // Viscosity with 2 decimals gives 73.30 and 8.86; with IsUsingSigFigs, EffluxTime's
        // DecimalPlaces of 3 counts figures, so 412.345 gives 412 and 0.0123456 gives 0.0123.
        new SettingsFile(SettingsPath).SaveSettings(UltraVisSettings(
        [
            new DataField { Name = "Name", Type = FieldType.String },
            new DataField { Name = "Viscosity", Type = FieldType.Double, DecimalPlaces = 2 },
            new DataField { Name = "EffluxTime", Type = FieldType.Double, DecimalPlaces = 3, IsUsingSigFigs = true },
            new DataField { Name = "IsValid", Type = FieldType.Bool },
            new DataField { Name = "CUSTOM TEXT1", Type = FieldType.CustomText, MetaData = "LAB" },
        ], "out_[InstrumentSerialNumber].csv"));

        Assert.True(new PollInstruments().Run());

        // The header line ends with the delimiter while data rows do not, and the file name took
        // SN7 from the samples' InstrumentSerialNumber.
        string[] expected = ["Name;Viscosity;EffluxTime;IsValid;CUSTOM TEXT1;", "Oil A;73.30;412;True;LAB", "Oil B;8.86;0.0123;False;LAB"];
        Assert.Equal(expected, File.ReadAllLines("out_SN7.csv"));
        LastRetrieved lastRetrieved = new LastRetrievedFile(@"c:\ProgramData\DaldaTec\FlowHub\LastRetrieved.json").LoadLastRetrieved()!;
        // The stored time is Oil B's completion time, the later of the two samples.
        Assert.Equal(new DateTime(2026, 12, 2, 10, 0, 0), Assert.Single(lastRetrieved.LastRetrievedList, x => x.Name == "Lab 1").DateTime);

        // With no newer sample, a second run leaves the file unchanged, so no row is written
        // twice.
        Assert.True(new PollInstruments().Run());
        Assert.Equal(expected, File.ReadAllLines("out_SN7.csv"));
    }

    [Fact]
    public void RunWithVIMatchingWritesTheVIRowAndBlacklistsThePair()
    {
        using WorkingFolder folder = new();
        folder.WriteCollection("127.0.0.1", "ultravis", "samples",
            Sample("65f000000000000000000011", "Oil C", 73.3, 300, 40, true, "2026-12-01T08:00:00Z"),
            Sample("65f000000000000000000012", "Oil C", 8.86, 100, 100, true, "2026-12-01T12:00:00Z"));
        Settings settings = UltraVisSettings([new DataField { Name = "Name", Type = FieldType.String }], "out.csv");
        settings.VISettings = new VISettings { IsEnabled = true, RequestedTemp = 40, VIFileName = "vi.csv" };
        new SettingsFile(SettingsPath).SaveSettings(settings);

        Assert.True(new PollInstruments().Run());

        // One header row plus a single VI row built from the two Oil C samples at TempTarget 40
        // and 100.
        string[] rows = File.ReadAllLines("vi.csv");
        Assert.Equal(2, rows.Length);
        // The last two fields agree with CalculateRequestedVisc and CalculateVI for 8.86 and 73.3
        // in RulesTests.
        Assert.Equal("Oil C,73.3,8.86,40,73.3,92", rows[1]);
        BlackList blackList = new BlackListFile(@"c:\ProgramData\DaldaTec\FlowHub\BlackList.json").LoadBlackList()!;
        // Both ids of the pair are blacklisted, the sample at TempTarget 100 first.
        Assert.Equal(["65f000000000000000000012", "65f000000000000000000011"], blackList.BlackListEntries.Select(x => x.Id));
    }
}
