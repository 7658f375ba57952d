/*
 * Holds one UltraVIS sample record behind IUltraVisSample, with starting values: -1 for C and E, 1
 * for efflux time, known viscosity, viscosity and position, 45000 for ThermalSoak, an empty
 * ObjectId and DateTime.MinValue. BuildMatchLists reads its Id, name, target temperature,
 * viscosity, validity and check-standard flags.
 */
using FlowHubCommon.Models.Interfaces;
using MongoDB.Bson;
using System;

namespace FlowHubCommon.Models
{
    public class UltraVisSample : IUltraVisSample
    {
        public double C { get; set; } = -1;
        public double E { get; set; } = -1;
        public double EffluxTime { get; set; } = 1;
        public ObjectId Id { get; set; } = ObjectId.Empty;
        public string InstrumentSerialNumber { get; set; } = "";
        public double KnownViscosity { get; set; } = 1;
        public string Name { get; set; } = "";
        public int Position { get; set; } = 1;
        public int ThermalSoak { get; set; } = 45000;
        public DateTime TimeCompleted { get; set; } = DateTime.MinValue;
        public double Viscosity { get; set; } = 1;
        public double StartToTopTime { get; set; }
        public double TempTarget { get; set; }
        public double TempRaw { get; set; }
        /// <summary>
        /// Get-only with no constructor to set it, so it always reads 0.
        /// </summary>
        public int Tray { get; }
        public bool IsValid { get; set; }
        public bool IsFailed { get; set; }
        public bool IsCheckStandard { get; set; }
        public double TempActual { get; set; }
        public double PercentDiffKV { get; set; }
    }
}
