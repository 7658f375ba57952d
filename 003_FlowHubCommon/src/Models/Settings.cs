/*
 * Root of the settings file. The constructor adds one empty, comma-delimited data schema for each
 * instrument type. Settings built in code, or loaded from a file without DataSchemas, therefore
 * start with an entry for every type.
 */
using System;
using System.Collections.Generic;

namespace FlowHubCommon.Models;
public class Settings
{
    public Settings()
    {
        foreach (InstrumentTypes instrumentType in Enum.GetValues(typeof(InstrumentTypes)))
        {
            DataSchemas.Add(new InstrumentDataFields
            {
                InstrumentType = instrumentType,
                DataFields = new List<DataField>(),
                Delimiter = ",",
                NetworkFileName = "",
                ShowHeaders = false,
            });
        }
    }
    public List<InstrumentConnection> InstrumentConnections { get; set; } = new();
    public List<InstrumentDataFields> DataSchemas { get; set; } = new();
    public VISettings VISettings { get; set; } = new();
}
