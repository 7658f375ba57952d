using FlowHubCommon;
using FlowHubCommon.Models;
using ResultsRetrieval;

namespace FlowHub.Tests;

[Collection(nameof(WorkingFolder))]
public class PollCycleTests
{
    private const string SettingsPath = @"c:\ProgramData\DaldaTec\FlowHub\Settings.json";
    private const string LastRetrievedPath = @"c:\ProgramData\DaldaTec\FlowHub\LastRetrieved.json";

    private static Settings UltraVisSettings(List<DataField> fields, string fileName, bool showHeaders)
    {
        Settings settings = new();
        settings.InstrumentConnections.Add(new InstrumentConnection { Name = "Lab 1", InstrumentType = InstrumentTypes.UltraVis, DatabaseName = "ultravis", IpAddress = "127.0.0.1" });
        InstrumentDataFields schema = settings.DataSchemas.First(x => x.InstrumentType == InstrumentTypes.UltraVis);
        schema.DataFields = fields;
        schema.NetworkFileName = fileName;
        schema.ShowHeaders = showHeaders;
        return settings;
    }

    [Fact]
    public void RunWritesTheNewSamplesToTheOutputFile()
    {
        using WorkingFolder folder = new();
        folder.WriteCollection("127.0.0.1", "ultravis", "samples",
            """{ "_id" : { "$oid" : "65f000000000000000000001" }, "Name" : "Oil A", "Viscosity" : 12.5, "TempTarget" : 100.0, "InstrumentSerialNumber" : "SN7", "TimeCompleted" : { "$date" : "2026-12-01T10:00:00Z" }, "BulbUsed" : 2 }""");
        new SettingsFile(SettingsPath).SaveSettings(UltraVisSettings([new DataField { Name = "Name", Type = DataField.FieldType.String }, new DataField { Name = "Viscosity", Type = DataField.FieldType.Double, DecimalPlaces = 2 }], "out.csv", false));

        Assert.True(new PollInstruments().Run());

        Assert.Equal(["Oil A,12.50"], File.ReadAllLines("out.csv"));
    }
}
