/*
 * Internal UltraVIS adapter backed by the simulator database type. It overrides only the latest
 * completion time and the new-sample query, keeping every other hook from InstrumentBase.
 */
using Database;
using FlowHubCommon.Models;

namespace FlowHubCommon.Instrument.Adapters
{
    internal class UltraVisSimulatorAdapter : InstrumentBase<UltraVisSample>
    {
        public UltraVisSimulatorAdapter(InstrumentConnection instrumentConnection) : base(instrumentConnection, DatabaseFactory.DatabaseType.UltraVisSimulator) { }

        protected override DateTime GetLastSampleDateTime(IEnumerable<UltraVisSample> samples)
        {
            return samples.Max(sample => sample.TimeCompleted);
        }

        protected override IEnumerable<UltraVisSample> GetNewSamples(DateTime lastRetrievedDate)
        {
            var allSamples = GetAllSamples();
            return allSamples.Where(sample => sample.TimeCompleted > lastRetrievedDate);
        }
    }
}
