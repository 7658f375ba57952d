/*
 * Adapter for CAV5 instruments that reads CAV5Sample records through the UltraVIS database type.
 * The serial number comes from the last record in query order and the retrieval date from the
 * latest completion. New samples are those completed strictly after the given date.
 */
using Database;
using FlowHubCommon.Models;

namespace FlowHubCommon.Instrument.Adapters
{
    public class CAV5Adapter : InstrumentBase<CAV5Sample>
    {
        public CAV5Adapter(InstrumentConnection instrumentConnection) : base(instrumentConnection, DatabaseFactory.DatabaseType.UltraVIS) { }

        protected override string GetInstrumentSerialNumber(IEnumerable<CAV5Sample> samples)
        {
            return samples.Last().InstrumentSerialNumber;
        }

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
