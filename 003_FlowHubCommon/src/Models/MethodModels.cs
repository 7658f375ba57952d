/*
 * Nested settings for a test method. MethodModel groups test soak times, drop criteria, advanced
 * bulb timing limits, and wash settings with per-solvent bulb washes. Every nested object and list
 * is created by its initializer, so a new MethodModel needs no further setup. BulbWashParamsModel
 * is a record holding only simple values, so two washes with equal settings compare equal. The
 * other types compare by reference.
 */
namespace FlowHubCommon.Models;
public class AdvancedParamsModel
{
    public int MaxEmptyTimeBulb { get; set; }
    public int MaxFillTimeBulb1 { get; set; }
    public int MinFillTimeBulb2 { get; set; }
    public int MinSelectTimeBulb1 { get; set; }
    public int OverdrawPercentBulb1 { get; set; } = 10;
    public int OverdrawPercentBulb2 { get; set; } = 10;
    public int OverdrawPercentBulb3 { get; set; } = 10;
    public int TubeEmptyTimePercent { get; set; }
}

public class DropCriteriaParamsModel
{
    public DifferenceModeEnum DifferenceMode { get; set; }
    public DropCriteriaModeEnum DropCriteriaMode { get; set; }
    public int MaxDeterminations { get; set; } = 3;
    public double MaxEffluxDifference { get; set; } = 0.2;
    public double MaxPercentDifference { get; set; } = 0.35;
    public int RequiredDeterminations { get; set; } = 2;
}

public class MethodModel
{
    public AdvancedParamsModel Advanced { get; set; } = new();
    public DropCriteriaParamsModel DropCriteria { get; set; } = new();
    public int Id { get; set; }
    public string Name { get; set; } = "Method";
    public TestParamsModel Test { get; set; } = new();
    public WashParamsModel Wash { get; set; } = new();
}

public class SolventParamsModel
{
    public List<BulbWashParamsModel> BulbWashes { get; set; } = new();
    public int Id { get; set; } = 1;
    public int MaxPressure { get; set; } = 40;
    public string Name { get; set; } = "";
}

public class TestParamsModel
{
    /// <summary>
    /// Soak times are plain numbers; their unit comes from SoakTimeUnits.
    /// </summary>
    public int SoakTimeBulb1 { get; set; } = 45;
    public int SoakTimeBulb2 { get; set; } = 45;
    public int SoakTimeBulb3 { get; set; } = 45;
    public SoakTimeUnitsEnum SoakTimeUnits { get; set; }
    public bool WetTube { get; set; }
}

public record BulbWashParamsModel
{
    public int Bulb { get; set; } = 1;
    public int NumberOfWashes { get; set; } = 1;
    public int DispenseRate { get; set; } = 25;
    public double Volume { get; set; } = 15;
}

public class WashParamsModel
{
    public double AirDryTemperature { get; set; } = 60;
    public int DryTime { get; set; } = 45;
    public bool IsAirDryEnabled { get; set; }
    public int SolventEvacuationTime { get; set; } = 20;
    /// <summary>
    /// Solvents starts empty, so a new method has no wash solvents until some are added.
    /// </summary>
    public List<SolventParamsModel> Solvents { get; set; } = new();
    public int TubeTipSoakTime { get; set; } = 20;
}
