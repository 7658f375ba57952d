/*
 * Rounds a double to a number of significant figures, and writes it with exactly that many
 * significant figures, trailing zeros kept and never in exponent form.
 */
using System.Globalization;

namespace FlowHubCommon;
public static class SignificantDigits
{
    /// <summary>
    /// Goes through the shortest text of that many figures, so the result prints as written:
    /// Round(1234.5678, 4) gives 1235 and Round(30.08493, 4) gives 30.08.
    /// </summary>
    public static double Round(double value, int digits)
    {
        return double.Parse(value.ToString("G" + digits, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The decimals needed follow from the exponent of the rounded value, so ToString(2.5, 3) gives
    /// "2.50" and ToString(0.0012345, 2) gives "0.0012". Written in the current culture.
    /// </summary>
    public static string ToString(double value, int digits)
    {
        double rounded = Round(value, digits);
        string exponentForm = rounded.ToString("E" + (digits - 1), CultureInfo.InvariantCulture);
        int exponent = int.Parse(exponentForm[(exponentForm.IndexOf('E') + 1)..], CultureInfo.InvariantCulture);
        return rounded.ToString("F" + Math.Max(digits - 1 - exponent, 0));
    }
}
