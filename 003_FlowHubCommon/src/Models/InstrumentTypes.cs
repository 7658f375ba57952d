/*
 * InstrumentFactory.Create switches on these values to pick an adapter.
 */
namespace FlowHubCommon.Models
{
    public enum InstrumentTypes //list of different kinematic analyzers supported
    {
        UltraVIS,

        UltraVisSimulator,

        CAV5,

        CAV5Simulator
    }
}
