/*
 * Settings for viscosity index matching; BuildMatchLists reads IncludeInvalidSamples to decide
 * whether invalid samples join the match lists.
 */
namespace FlowHubCommon.Models
{
    public class VISettings
    {
        public bool IsEnabled { get; set; }
        public double RequestedTemp { get; set; }
        public bool IncludeInvalidSamples { get; set; }
        public string VIFileName { get; set; } = "";
    }
}
