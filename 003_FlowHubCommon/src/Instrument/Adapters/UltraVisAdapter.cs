/*
 * Adapter for UltraVIS instruments reading UltraVisSample records from the UltraVIS database type.
 * It takes the serial number from the last record in query order and the retrieval date from the
 * latest completion, and keeps samples completed strictly after the given date.
 */
using Database;
using FlowHubCommon.Models;

namespace FlowHubCommon.Instrument.Adapters
{
    public class UltraVisAdapter : InstrumentBase<UltraVisSample>
    {
        public UltraVisAdapter(InstrumentConnection instrumentConnection) : base(instrumentConnection, DatabaseFactory.DatabaseType.UltraVIS) { }

        protected override string GetInstrumentSerialNumber(IEnumerable<UltraVisSample> samples)
        {
            return samples.Last().InstrumentSerialNumber;
        }

        protected override DateTime GetLastSampleDateTime(IEnumerable<UltraVisSample> samples)
        {
            return samples.Max(sample => sample.TimeCompleted);
        }

        protected override IEnumerable<UltraVisSample> GetNewSamples(DateTime lastRetrievedDate)
        {
            var allSamples = GetAllSamples();
            return allSamples.Where(sample => sample.TimeCompleted > lastRetrievedDate);
        }

        /// <summary>
        /// Filters an already loaded collection rather than querying again, with the same strict
        /// after-date rule.
        /// </summary>
        protected override IEnumerable<UltraVisSample> GetNewSamplesFromAll(DateTime lastRetrievedDate, IEnumerable<UltraVisSample> allSamples)
        {
            return allSamples.Where(sample => sample.TimeCompleted > lastRetrievedDate);
        }
    }
}
