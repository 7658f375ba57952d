/*
 * Extension methods that treat two doubles, or two floats, as equal when they match exactly or
 * differ by less than a tolerance the caller can pass.
 */
namespace FlowHubCommon;
public static class Precision
{
    /// <summary>
    /// The default tolerances pass a rounding error, not a difference a measurement would show.
    /// </summary>
    public const double DOUBLE_EPSILON = 1e-9;
    public const float FLOAT_EPSILON = 1e-5f;
    public static bool AlmostEquals(this double a, double b, double epsilon = DOUBLE_EPSILON)
    {
        if (a == b)
        {
            return true;
        }

        return Math.Abs(a - b) < epsilon;
    }
    public static bool AlmostEquals(this float a, float b, float epsilon = FLOAT_EPSILON)
    {
        if (a == b)
        {
            return true;
        }

        return Math.Abs(a - b) < epsilon;
    }
}
