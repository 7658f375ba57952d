/*
 * One row of a table: a KV value paired with L and H.
 */
namespace FlowHubCommon.Models
{
    public class VIEntry
    {
        public double H { get; set; }
        public double KV { get; set; }
        public double L { get; set; }
    }
}
