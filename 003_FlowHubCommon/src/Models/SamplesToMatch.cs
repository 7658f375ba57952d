/*
 * One sample result to pair by name and completion time; temperature and viscosity default to -1.
 */
using System;

namespace FlowHubCommon.Models;
public class SamplesToMatch
{
    public string Id { get; set; }
    public string SampleName { get; set; } = "";
    public double Temperature { get; set; } = -1;
    public double Viscosity { get; set; } = -1;
    public DateTime TimeCompleted { get; set; }
}
