/*
 * Extension methods that treat two doubles, or two floats, as equal when they match exactly or
 * differ by less than a tolerance the caller can pass.
 */
namespace FlowHubCommon;
public static class Precision
{
    /// <summary>
    /// double.Epsilon is the smallest positive double. With this default, only a difference of zero
    /// passes the tolerance test.
    /// </summary>
    public const double DOUBLE_EPSILON = double.Epsilon;
    public const float FLOAT_EPSILON = float.Epsilon;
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
