/*
 * Holds viscosity index results per sample; every number starts at -1 and the name empty until
 * assigned.
 */
namespace FlowHubCommon.Models
{
    public class VIModel
    {
        public double RequestedTemp { get; set; } = -1;
        public string SampleName { get; set; } = "";
        public double ViscAt100 { get; set; } = -1;
        public double ViscAt40 { get; set; } = -1;
        public double ViscAtRequested { get; set; } = -1;
        public double ViscosityIndex { get; set; } = -1;
    }
}
