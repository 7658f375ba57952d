/*
 * Takes kinematic viscosities measured at two temperatures and estimates the viscosity at a third.
 * Also computes a viscosity index from viscosities at 100 and 40 degrees. The estimate works on a
 * double-log transform of viscosity against the log of absolute temperature, adding a correction
 * term going in and removing one coming out. Index L and H values come from closed-form quadratics
 * above 70, or from the supplied table at or below it.
 */
using FlowHubCommon.Models;

namespace FlowHubCommon;
public static class VICalculations
{
    public static double CalculateRequestedVisc(double highVisc, double lowVisc, double highTemp, double lowTemp, double requestedTemp)
    {
        // Temperatures arrive in degrees Celsius and are shifted to kelvin before the base-10 logs
        // are taken.
        double lowTempK = lowTemp + 273.15;
        double highTempK = highTemp + 273.15;
        double m;

        double reqTempK = requestedTemp + 273.15;

        double logHighTemp = Math.Log(highTempK, 10);
        double logLowTemp = Math.Log(lowTempK, 10);
        double logRequestedTemp = Math.Log(reqTempK, 10);

        double zHighVisc = CalculateZ(highVisc);
        double zLowVisc = CalculateZ(lowVisc);

        // The slope is the Z difference over the reversed log-temperature difference, so the next
        // line subtracts m times the requested log temperature. Equal high and low temperatures
        // make this a division by zero.
        m = (zHighVisc - zLowVisc) / (logLowTemp - logHighTemp);
        double z = zLowVisc + m * logLowTemp - m * logRequestedTemp;

        // This undoes the double log and the 0.7 offset. The next line removes a small exponential
        // correction, much as CalculateZ adds one.
        double outputVisc = Math.Pow(10, Math.Pow(10, z)) - 0.7;
        double outputViscCorrected = outputVisc - Math.Exp(-0.7487 - 3.295 * outputVisc + 0.6119 * Math.Pow(outputVisc, 2) - 0.3193 * Math.Pow(outputVisc, 3));

        return SignificantDigits.Round(outputViscCorrected, 4);
    }

    public static double CalculateVI(double viscAt100, double viscAt40, VITable viTable)
    {
        double L;
        double H;

        // Above 70, L and H come from quadratics in the 100-degree viscosity. For example, 80
        // gives L = 5345.92 + 1173.6 - 216 = 6303.52 and H = 1077.76 + 948 - 97 = 1928.76.
        if (viscAt100 > 70)
        {
            L = (0.8353 * (viscAt100 * viscAt100)) + (14.67 * viscAt100) - 216;
            H = (0.1684 * (viscAt100 * viscAt100)) + (11.85 * viscAt100) - 97;
        }
        else
        { 
            VIEntry matchingVisc = GetLAndHValues(viscAt100, viTable);
            L = matchingVisc.L;
            H = matchingVisc.H;
            // A viscosity outside the table has no L and H, and so no index.
            if (L == 0 && H == 0)
            {
                return double.NaN;
            }
        }
        
        double outputViscosityIndex;

        if (viscAt40 > H)
        {
            outputViscosityIndex = (L - viscAt40) / (L - H) * 100;
        }
        else if(viscAt40 < H)
        {
            // N is a ratio of logarithms, so natural logs give the same value as base-10 ones. A
            // 100-degree viscosity of exactly 1 makes the denominator zero.
            double N = (Math.Log(H) - Math.Log(viscAt40)) / Math.Log(viscAt100);
            outputViscosityIndex = ((Math.Pow(10, N) - 1) / 0.00715) + 100;
        }
        else
        {
            outputViscosityIndex = 100;
        }

        // Rounds to a whole number with halves going away from zero, so 95.5 becomes 96.
        return Math.Round(outputViscosityIndex, 0, MidpointRounding.AwayFromZero);
    }

    static double CalculateZ(double viscosity)
    {
        double x = viscosity;
        return Math.Log(Math.Log(x + 0.7 + Math.Exp(-1.47 - 1.84 * x - 0.51 * (x * x)), 10), 10);
    }

    static VIEntry GetLAndHValues(double viscosity, VITable viTable)
    {
        VIEntry? matchingVisc = viTable.VIEntries.FirstOrDefault(x => x.KV == viscosity);
        if (matchingVisc != null)
        {
            return matchingVisc;
        }
        // These picks are the nearest neighbouring rows only when VIEntries is sorted by ascending
        // KV.
        VIEntry? moreVisc = viTable.VIEntries.FirstOrDefault(x => x.KV > viscosity);
        VIEntry? lessVisc = viTable.VIEntries.LastOrDefault(x => x.KV < viscosity);
        // A viscosity below the first row or above the last returns a new default VIEntry instead
        // of extrapolating. CalculateVI then returns NaN for that entry's zero L and H.
        if (moreVisc == null || lessVisc == null)
        {
            Cannonlog.Log.Error($"Could not extrapolate data for viscosity {viscosity}");
            return new VIEntry();
        }
        // For example, viscosity 5 between rows KV 4 (L 10) and KV 6 (L 20) gives 10 + 1 × 10 / 2
        // = 15. The results are then rounded to two decimals.
        double unroundedL = LinearInterpolation(viscosity, lessVisc.KV, lessVisc.L, moreVisc.KV, moreVisc.L);
        double unroundedH = LinearInterpolation(viscosity, lessVisc.KV, lessVisc.H, moreVisc.KV, moreVisc.H);

        double L = Math.Round(unroundedL, 2, MidpointRounding.AwayFromZero);
        double H = Math.Round(unroundedH, 2, MidpointRounding.AwayFromZero);
        VIEntry outputLH = new() { H = H, L = L, KV = viscosity };
        return outputLH;
    }

    private static double LinearInterpolation(double known, double x0, double y0, double x1, double y1)
    {
        return y0 + (known - x0) * (y1 - y0) / (x1 - x0);
    }
}
