/*
 * Internal CAV5 adapter backed by the simulator database type. It overrides only the latest
 * completion time and the new-sample query, keeping every other hook from InstrumentBase.
 */
using Database;
using FlowHubCommon.Models;

namespace FlowHubCommon.Instrument.Adapters
{
    internal class CAV5SimulatorAdapter : InstrumentBase<CAV5Sample>
    {
        public CAV5SimulatorAdapter(InstrumentConnection instrumentConnection) : base(instrumentConnection, DatabaseFactory.DatabaseType.UltraVisSimulator) { }

        protected override DateTime GetLastSampleDateTime(IEnumerable<CAV5Sample> samples)
        {
            return samples.Max(sample => sample.TimeCompleted);
        }

        protected override IEnumerable<CAV5Sample> GetNewSamples(DateTime lastRetrievedDate)
        {
            var allSamples = GetAllSamples();
            return allSamples.Where(sample => sample.TimeCompleted > lastRetrievedDate);
        }

    }
}
