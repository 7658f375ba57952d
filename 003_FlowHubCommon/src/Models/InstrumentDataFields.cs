/*
 * Describes a delimited data layout for one instrument type: ordered fields, delimiter, optional
 * header row and file name. Each DataField sets a name, value type, decimal places or significant
 * figures, and a number of determinations defaulting to one.
 */
using System;
using System.Collections.Generic;

namespace FlowHubCommon.Models;
public class InstrumentDataFields
{
    public InstrumentTypes InstrumentType { get; set; }
    public bool ShowHeaders { get; set; }
    public List<DataField> DataFields { get; set; } = new();
    public string Delimiter { get; set; } = "";
    public string NetworkFileName { get; set; } = "";
}

public class DataField
{
    public int Determinations { get; set; } = 1;
    public int DecimalPlaces { get; set; }
    public bool IsUsingSigFigs { get; set; }
    public string MetaData { get; set; } = "";
    public string Name { get; set; } = "";
    public FieldType Type { get; set; } 

    public enum FieldType
    {
        String,
        Integer,
        Double,
        Bool,
        DateTime,
        Object,
        CustomText,
        Image
    }
}
