/*
 * Holds a list of VIEntry rows; VIEntries stays null until assigned.
 */
namespace FlowHubCommon.Models
{
    public class VITable
    {
        public List<VIEntry> VIEntries { get; set; }
    }
}
