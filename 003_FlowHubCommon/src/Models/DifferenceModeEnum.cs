/*
 * Declares five difference modes: percent, efflux, both, either and none.
 */
namespace FlowHubCommon.Models
{
    public enum DifferenceModeEnum
    {
        PercentDifference,
        EffluxDifference,
        Both,
        Either,
        None
    }
}
