/*
 * InstrumentFactory.Create switches on these values to pick an adapter.
 */
namespace FlowHubCommon.Models
{
    public enum InstrumentTypes //list of different kinematic analyzers supported
    {
        UltraVis,

        UltraVisSimulator,

        CAV5,

        CAV5Simulator,

        None,

        BeckmanCoulter,

        Cytoflex,

        UltraVisOld,

        CAV5Old,

        VF,

        ASTM
    }
}
