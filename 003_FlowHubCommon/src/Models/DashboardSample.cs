/*
 * A sample record that satisfies both IUltraVisSample and ICAV5Sample, so one type can carry
 * results of either kind. It repeats the CAV5Sample fields with the same defaults and adds
 * StartToTopTime and TempRaw.
 */
using FlowHubCommon.Models.Interfaces;
using MongoDB.Bson;

namespace FlowHubCommon.Models;
public class DashboardSample : IUltraVisSample, ICAV5Sample
{
    public double C { get; set; } = 1;
    public int BulbUsed { get; set; }
    public double E { get; set; } = 2;
    public double EffluxTime { get; set; } = 1;
    public List<double> EffluxTimeList { get; set; } = new();
    public string FailureNote { get; set; } = "";
    public int GroupId { get; set; }
    /// <summary>
    /// Blacklist and SamplesToMatch ids are strings, while this one is a BSON ObjectId, so it must
    /// be turned into text before comparing.
    /// </summary>
    public ObjectId Id { get; set; }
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
    public double StartToTopTime { get; set; }
    public SampleStateEnum State { get; set; }
    public DateTime TimeCompleted { get; set; } = new();
    public double TempActual { get; set; }
    public double TempRaw { get; set; }
    public double TempTarget { get; set; }
    public int Tray { get; set; } = 1;
    public int ThermalSoak { get; set; }
    public double Viscosity { get; set; } = 1;
    public List<double> ViscosityList { get; set; } = new();
}
