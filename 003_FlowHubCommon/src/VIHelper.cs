/*
 * Pairs samples measured at a high and a low temperature. For each pair it derives viscosities at
 * 100 and 40 degrees, at the temperature requested in settings, and the viscosity index. Each call
 * loads the blacklist from a fixed path and returns it through the out parameter. When asked, the
 * ids of both samples of every pair are appended to it; saving it is left to the caller. Matched
 * low-temperature samples are removed from the caller's list, so each can pair only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using FlowHubCommon.Models;
using Cannonlog;

namespace FlowHubCommon;
public class VIHelper
{
    private readonly BlackListFile blackListFile = new(@"c:\ProgramData\DaldaTec\FlowHub\BlackList.json");
    private readonly VITable vITable = JsonSerializer.Deserialize<VITable>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "VITable.json")))!;
    public List<VIModel> FindMatches(List<SamplesToMatch> samplesAtHighTemp, List<SamplesToMatch> samplesAtLowTemp, bool updateBlackList, Settings settings, out BlackList blackList)
    {
        Log.Info($"Finding Matches");
        List<VIModel> matched = new();
        blackList = blackListFile.LoadBlackList()!;
        foreach (var sampleAtHighTemp in samplesAtHighTemp)
        {

            // A pair needs the same name and completion times within 48 hours in either direction.
            // The first qualifying low-temperature sample in list order wins. For example, a run
            // at noon pairs with a same-named run from up to two days before or after.
            var sampleAtLowTemp = samplesAtLowTemp
                .FirstOrDefault(x => x.SampleName == sampleAtHighTemp.SampleName
                                     && Math.Abs((x.TimeCompleted - sampleAtHighTemp.TimeCompleted).TotalHours) <= 48);
            if (sampleAtLowTemp != null)
            {
                double viscAt100 = sampleAtHighTemp.Viscosity;
                double viscAt40 = sampleAtLowTemp.Viscosity;

                // A sample not run at exactly 100 or 40 degrees gets an estimated value at that
                // temperature. Otherwise the measured value is kept. Both estimates use the raw
                // measured pair, not each other's result.
                if (sampleAtHighTemp.Temperature != 100)
                {
                    viscAt100 = VICalculations.CalculateRequestedVisc(sampleAtHighTemp.Viscosity, sampleAtLowTemp.Viscosity, sampleAtHighTemp.Temperature, sampleAtLowTemp.Temperature, 100);
                }
                if (sampleAtLowTemp.Temperature != 40)
                {
                    viscAt40 = VICalculations.CalculateRequestedVisc(sampleAtHighTemp.Viscosity, sampleAtLowTemp.Viscosity, sampleAtHighTemp.Temperature, sampleAtLowTemp.Temperature, 40);
                }

                // The requested-temperature value is estimated from the 100/40 pair, not from the
                // raw measurements.
                double viscAtRequested = VICalculations.CalculateRequestedVisc(viscAt100, viscAt40, 100, 40, settings.VISettings.RequestedTemp);
                double viscosityIndex = VICalculations.CalculateVI(viscAt100, viscAt40, vITable);
                
                matched.Add(new VIModel
                {
                    RequestedTemp = settings.VISettings.RequestedTemp,
                    SampleName = sampleAtHighTemp.SampleName,
                    ViscAt40 = viscAt40,
                    ViscAt100 = viscAt100,
                    ViscosityIndex = viscosityIndex,
                    ViscAtRequested = viscAtRequested
                });

                // Remove the first item found that matches the name from the 40 degree entries to prevent multiple VI calculations for the same pairing e.g. 100 degree value A matches with 40 degree value A X1 times and 40 degree value B X1 times
                samplesAtLowTemp.Remove(sampleAtLowTemp);
                // Ids are appended without checking whether they are already listed, so repeated
                // calls can add the same id more than once.
                if (updateBlackList)
                {
                    blackList.BlackListEntries.Add(new () { DateAdded = DateTime.Now, Id = sampleAtHighTemp.Id });
                    blackList.BlackListEntries.Add(new () { DateAdded = DateTime.Now, Id = sampleAtLowTemp.Id });
                }
            }
        }
        Log.Info($"All Matches Count: {matched.Count}");
        return matched;
    }
}
