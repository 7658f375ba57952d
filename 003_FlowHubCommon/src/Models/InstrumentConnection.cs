/*
 * Network settings and database name for one configured instrument, kept in the settings list of
 * connections.
 */
namespace FlowHubCommon.Models;
public class InstrumentConnection
{
    public InstrumentTypes InstrumentType { get; set; }
    public string DatabaseName { get; set; } = "";
    public string Gateway { get; set; } = "";
    public string IpAddress { get; set; } = "";
    public string Name { get; set; } = "";
    public string SerialNumber { get; set; } = "";
    public string Subnetmask { get; set; } = "";
}
