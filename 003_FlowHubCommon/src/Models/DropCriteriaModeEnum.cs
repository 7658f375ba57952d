/*
 * Declares three drop criteria modes: Any, Successive and Max.
 */
namespace FlowHubCommon.Models
{
    public enum DropCriteriaModeEnum
    {
        Any,
        Successive,
        Max
    }
}
