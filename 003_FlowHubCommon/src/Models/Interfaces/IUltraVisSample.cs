/*
 * Declares the UltraVIS sample fields read by the database query and BuildMatchLists, covering
 * raw, target and actual temperatures, efflux timing, and validity flags.
 */
namespace FlowHubCommon.Models.Interfaces
{
    public interface IUltraVisSample
    {
        double C { get; set; }
        double E { get; set; }
        double EffluxTime { get; set; }
        string InstrumentSerialNumber { get; set; }
        bool IsCheckStandard { get; set; }
        bool IsFailed { get; set; }
        bool IsValid { get; set; }
        double KnownViscosity { get; set; }
        string Name { get; set; }
        double PercentDiffKV { get; set; }
        int Position { get; set; }
        double StartToTopTime { get; set; }
        double TempActual { get; set; }
        double TempRaw { get; set; }
        double TempTarget { get; set; }
        int ThermalSoak { get; set; }
        DateTime TimeCompleted { get; set; }
        /// <summary>
        /// Read-only here, so Tray cannot be set through the interface.
        /// </summary>
        int Tray { get; }
        double Viscosity { get; set; }
    }
}
