/*
 * Declares the units, seconds, minutes or hours, a soak time may use.
 */
namespace FlowHubCommon.Models
{
    public enum SoakTimeUnitsEnum
    {
        Seconds,
        Minutes,
        Hours
    }
}
