/*
 * Declares the states a sample can be in, from empty to preheating.
 */
namespace FlowHubCommon.Models
{
    public enum SampleStateEnum
    {
        EmptySample,
        Configured,
        Running,
        Completed,
        Passed,
        Preheating
    };
}
