/*
 * Declares the fields of a CAV5 sample record: measurement and status values like an UltraVIS
 * sample, plus bulb, group, preheat, state and failure note. Its two list properties are the ones
 * InstrumentBase expands into one column per determination.
 */
namespace FlowHubCommon.Models.Interfaces
{
    public interface ICAV5Sample
    {
        int BulbUsed { get; set; }
        double C { get; set; }
        double E { get; set; }
        double EffluxTime { get; set; }
        List<double> EffluxTimeList { get; set; }
        string FailureNote { get; set; }
        int GroupId { get; set; }
        string InstrumentSerialNumber { get; set; }
        bool IsCheckStandard { get; set; }
        bool IsFailed { get; set; }
        bool IsPreheated { get; set; }
        bool IsValid { get; set; }
        double KnownViscosity { get; set; }
        /// <summary>
        /// When named in the schema as an Object field, only the method's Name is written.
        /// </summary>
        MethodModel Method { get; set; }
        string Name { get; set; }
        double PercentDiffKV { get; set; }
        int Position { get; set; }
        SampleStateEnum State { get; set; }
        double TempActual { get; set; }
        double TempTarget { get; set; }
        int ThermalSoak { get; set; }
        DateTime TimeCompleted { get; set; }
        int Tray { get; set; }
        double Viscosity { get; set; }
        List<double> ViscosityList { get; set; }
    }
}
