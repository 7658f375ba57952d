/*
 * Data record for one sample result, implementing ICAV5Sample. It holds measured viscosity, efflux
 * times, temperatures, method settings and pass or fail state. Several fields default to non-zero
 * values (C, EffluxTime, KnownViscosity, Viscosity, Position and Tray to 1, E to 2), so a new
 * object never carries zeros there.
 */
using FlowHubCommon.Models.Interfaces;

namespace FlowHubCommon.Models;
public class CAV5Sample : ICAV5Sample
{
    public double C { get; set; } = 1;
    public int BulbUsed { get; set; }
    public double E { get; set; } = 2;
    public double EffluxTime { get; set; } = 1;
    /// <summary>
    /// EffluxTime and Viscosity sit beside their lists, and nothing here keeps each single value in
    /// step with its list.
    /// </summary>
    public List<double> EffluxTimeList { get; set; } = new();
    public string FailureNote { get; set; } = "";
    public int GroupId { get; set; }
    public string InstrumentSerialNumber { get; set; } = "";
    public bool IsCheckStandard { get; set; }
    public bool IsFailed { get; set; }
    public bool IsPreheated { get; set; }
    public bool IsValid { get; set; }
    public double KnownViscosity { get; set; } = 1;
    public MethodModel Method { get; set; } = new();
    public string Name { get; set; } = "";
    public int Position { get; set; } = 1;
    public double PercentDiffKV { get; set; }
    public SampleStateEnum State { get; set; }
    public DateTime TimeCompleted { get; set; } = new();
    public double TempActual { get; set; }
    public double TempTarget { get; set; }
    public int Tray { get; set; } = 1;
    public int ThermalSoak { get; set; }
    public double Viscosity { get; set; } = 1;
    public List<double> ViscosityList { get; set; } = new();
}
