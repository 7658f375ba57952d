/*
 * Pulls completed samples from an instrument database and turns them into delimited text plus
 * viscosity index match lists. InstrumentFactory maps a connection's instrument type to an
 * adapter, and each adapter derives from InstrumentBase<T>, which builds its database query object
 * in the constructor. ProcessInstrument connects and reads a window reaching one day before the
 * last retrieval date. It can sort those samples into 40 and 100 degree lists, then formats only
 * the strictly newer samples, field by field, through reflection over the user's DataField schema.
 * The serial number and latest completion time come from virtual hooks that adapters override.
 */
using Cannonlog;
using Database;
using FlowHubCommon.Models;
using MongoDB.Bson;
using System.Reflection;
using System.Text;
using static FlowHubCommon.Models.DataField;

namespace FlowHubCommon.Instrument
{
    /// <summary>
    /// Implemented by InstrumentBase&lt;T&gt;, so callers drive any adapter without knowing its
    /// sample type.
    /// </summary>
    public interface IInstrument
    {
        ProcessResults ProcessInstrument(DateTime lastRetrievedDate, List<DataField> dataSchema, string delimiter, bool isVIMatching, BlackList blackList, Settings settings);
        public bool TestConnection();
    }
    /// <summary>
    /// Immutable result of one ProcessInstrument run; IsSuccess false with empty output and a
    /// default DateTime marks a run that failed to connect or found no samples.
    /// </summary>
    public readonly struct ProcessResults
    {
        public string FormattedOutput { get; init; }
        public string InstrumentSerialNumber { get; init; }
        public bool IsSuccess { get; init; }
        public DateTime LastRetrievedDate { get; init; }
        public List<SamplesToMatch> SamplesAt100 { get; init; }
        public List<SamplesToMatch> SamplesAt40 { get; init; }

        /// <summary>
        /// Takes the 40 degree list before the 100 degree list, the reverse of the property order;
        /// swapping the arguments would silently exchange the two lists.
        /// </summary>
        public ProcessResults(bool isSuccess, string formattedOutput, DateTime lastRetrievedDate, string instrumentSerialNumber, List<SamplesToMatch> samplesAt40, List<SamplesToMatch> samplesAt100)
        {
            IsSuccess = isSuccess;
            FormattedOutput = formattedOutput;
            LastRetrievedDate = lastRetrievedDate;
            InstrumentSerialNumber = instrumentSerialNumber;
            SamplesAt100 = samplesAt100;
            SamplesAt40 = samplesAt40;
        }
    }
    public static class InstrumentFactory
    {
        /// <summary>
        /// The instrument type also fixes the database type through the adapter chosen; any enum
        /// value without a case here throws NotImplementedException.
        /// </summary>
        public static IInstrument Create(InstrumentConnection connection) 
        {
            return connection.InstrumentType switch
            {
                InstrumentTypes.UltraVis => new Adapters.UltraVisAdapter(connection),
                InstrumentTypes.UltraVisSimulator => new Adapters.UltraVisSimulatorAdapter(connection),
                InstrumentTypes.CAV5 => new Adapters.CAV5Adapter(connection),
                InstrumentTypes.CAV5Simulator => new Adapters.CAV5SimulatorAdapter(connection),
                _ => throw new NotImplementedException(),
            };
        }
    }
    public class InstrumentBase<T> : IInstrument
    {
        /// <summary>
        /// Built once per instance and shared by Connect, GetAllSamples and ProcessInstrument.
        /// </summary>
        protected readonly IDatabaseQuery<T> databaseQuery;
        private readonly InstrumentConnection connection;

        /// <summary>
        /// The adapter supplies databaseType; the query object exists from here on, but nothing is
        /// connected until Connect runs.
        /// </summary>
        public InstrumentBase(InstrumentConnection instrumentConnection, DatabaseFactory.DatabaseType databaseType)
        {
            connection = instrumentConnection;
            databaseQuery = DatabaseFactory.Create<T>(databaseType);
        }
        /// <summary>
        /// Sorts samples into match lists, each entry carrying name, target temperature, viscosity
        /// rounded with SignificantDigits.Round to 4, Id and completion time. Blacklisted Ids and
        /// check standards are always skipped, invalid samples unless IncludeInvalidSamples is set.
        /// Samples with viscosity under 2 or outside both temperature bands are also skipped.
        /// Example: TempTarget 100 with Viscosity 12.3 goes to the 100 list, TempTarget 40 with
        /// Viscosity 1.8 goes to neither.
        /// </summary>
        public void BuildMatchLists(IEnumerable<UltraVisSample> allSamples, Settings settings, out List<SamplesToMatch> matchingSet100, out List<SamplesToMatch> matchingSet40, BlackList blackList)
        {
            Cannonlog.Log.Info("Building Matches!");
            matchingSet100 = new List<SamplesToMatch>();
            matchingSet40 = new List<SamplesToMatch>();

            foreach (UltraVisSample sample in allSamples)
            {
                // Blacklist entries hold Ids as strings, so the ObjectId is compared in its string
                // form.
                if (blackList.BlackListEntries.Exists(x => x.Id == sample.Id.ToString())
                 || sample.IsCheckStandard)
                {
                    continue;
                }
                //filter out sample that are invalid, if told to ignore invalid
                if (!settings.VISettings.IncludeInvalidSamples && !sample.IsValid)
                {
                    continue;
                }
                //assign sample to 100 or 40 temp
                if (sample.TempTarget >= 90
                    && sample.TempTarget <= 110
                    && sample.Viscosity >= 2)
                {
                    // Bounds are inclusive, so a target of exactly 90 or 110 lands in this list.
                    matchingSet100.Add(new SamplesToMatch
                    {
                        SampleName = sample.Name,
                        Temperature = sample.TempTarget,
                        Viscosity = SignificantDigits.Round(sample.Viscosity, 4),
                        Id = sample.Id.ToString(),
                        TimeCompleted = sample.TimeCompleted
                    });
                }
                else if (sample.TempTarget >= 30
                    && sample.TempTarget <= 50
                    && sample.Viscosity >= 2)
                {
                    // Targets from 30 to 50 inclusive; anything above 50 and below 90 is dropped.
                    matchingSet40.Add(new SamplesToMatch
                    {
                        SampleName = sample.Name,
                        Temperature = sample.TempTarget,
                        Viscosity = SignificantDigits.Round(sample.Viscosity, 4),
                        Id = sample.Id.ToString(),
                        TimeCompleted = sample.TimeCompleted
                    });
                }
            }
        }

        /// <summary>
        /// Requires a successful Connect; without it the all-empty result comes back and no query
        /// runs.
        /// </summary>
        public ProcessResults ProcessInstrument(DateTime lastRetrievedDate, List<DataField> dataSchema, string delimiter, bool isVIMatching, BlackList blackList, Settings settings)
        {
            // Returned as is when the connection fails.
            ProcessResults results = new(false, "", new DateTime(), "", [], []);

            if (!Connect())
            {
                Log.Error("Failed to connect to database.");
                return results;
            }

            // windowStart holds the time one day before lastRetrievedDate, so samples already
            // exported still feed the match lists. Example: lastRetrievedDate 10:00 on the 2nd
            // gives a window starting at 10:00 on the 1st.
            DateTime windowStart = lastRetrievedDate.AddDays(-1);
            // The collection expression runs the query once, so the checks, filters and casts
            // below all use the same in-memory list.
            List<UltraVisSample> allSamples = [.. ((IDatabaseQuery<UltraVisSample>)(object)databaseQuery).GetQueryable().Where(x => x.TimeCompleted > windowStart)];
            bool success = true;

            // An empty window ends the run unsuccessful, with a default DateTime in place of a
            // retrieval date.
            if (allSamples == null || !allSamples.Any())
            {
                Log.Info("No new samples retrieved.");
                results = new ProcessResults(false, "", new DateTime(), "", [], []);
                return results;
            }
            Log.Info($"New sample count: {allSamples.Count}");
            // When samples exist only in the one-day lookback, the run is marked unsuccessful but
            // still builds match lists and returns, with empty formatted output.
            if (!allSamples.Any(x => x.TimeCompleted > lastRetrievedDate))
            {
                Log.Error($"No samples newer than {lastRetrievedDate}");
                success = false;
            }
            // Stay empty when matching is off, so the result never carries null lists.
            List<SamplesToMatch> matchingSet100 = [];
            List<SamplesToMatch> matchingSet40 = [];

            if (isVIMatching)
            {
                BuildMatchLists(allSamples, settings, out matchingSet100, out matchingSet40, blackList);
            }

            // The cast through object hands the list to the T-typed hooks; both see the whole
            // window, so with nothing newer the returned date is at most lastRetrievedDate.
            string instrumentSerialNumber = GetInstrumentSerialNumber((IEnumerable<T>)(object)allSamples);
            DateTime lastRetrieved = GetLastSampleDateTime((IEnumerable<T>)(object)allSamples);
            // Properties are resolved once here, not per sample.
            List<PropertyInfo> propertyInfos = GetUserDefinedPropertyInfos(dataSchema);
            // Only samples strictly newer than lastRetrievedDate are written, so one completed
            // exactly at that moment is excluded.
            string formattedOutput = FormatSamples((IEnumerable<T>)(object)allSamples.Where(x => x.TimeCompleted > lastRetrievedDate), dataSchema, propertyInfos, delimiter);
            return new ProcessResults(success, formattedOutput, lastRetrieved, instrumentSerialNumber, matchingSet40, matchingSet100);
        }

        /// <summary>
        /// Only attempts Connect; logs and returns false on failure.
        /// </summary>
        public bool TestConnection()
        {
            if (!Connect())
            {
                Log.Error("Failed to connect to database.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Lets adapters read every record through the shared query object.
        /// </summary>
        protected IEnumerable<T> GetAllSamples()
        {
            return databaseQuery.GetAllSamples();
        }

        /// <summary>
        /// Base versions of these hooks throw NotImplementedException; adapters override the ones
        /// they support.
        /// </summary>
        protected virtual string GetInstrumentSerialNumber(IEnumerable<T> samples)
        {
            throw new NotImplementedException();
        }

        protected virtual DateTime GetLastSampleDateTime(IEnumerable<T> samples)
        {
            throw new NotImplementedException();
        }

        protected virtual IEnumerable<T> GetNewSamples(DateTime lastRetrievedDate)
        {
            throw new NotImplementedException();
        }

        protected virtual IEnumerable<T> GetNewSamplesFromAll(DateTime lastRetrievedDate, IEnumerable<UltraVisSample> allSamples)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes a list field as exactly Determinations delimited slots, leaving a slot empty when
        /// the list is short and ignoring extra values. Example: Determinations 3, values [1.5], 2
        /// decimal places and a comma give "1.50,,"; Determinations 0 gives an empty string.
        /// </summary>
        private static string BuildStringFromList(List<double> inputList, string delimeter, DataField schema)
        {
            StringBuilder stringBuilder = new();
            for (int i = 0; i < schema.Determinations; i++)
            {
                if (i < inputList.Count)
                {
                    var s = FormattedDouble(schema.IsUsingSigFigs, schema.DecimalPlaces, inputList[i]);
                    _ = stringBuilder.Append(s);
                }
                // No delimiter after the last slot, so the slot count stays fixed for every
                // sample.
                if (i < schema.Determinations - 1)
                {
                    _ = stringBuilder.Append($"{delimeter}");
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// One line per sample in input order, each ended by AppendLine; no samples yields an empty
        /// string.
        /// </summary>
        private static string FormatSamples(IEnumerable<T> samples, List<DataField> dataSchema, List<PropertyInfo> propertyInfos, string delimiter)
        {
            Log.Info($"Formatting samples...");
            StringBuilder stringBuilder = new();
            foreach (T sample in samples)
            {
                var formattedSample = GetFormattedSample(sample, dataSchema, propertyInfos, delimiter);
                _ = stringBuilder.AppendLine(formattedSample);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// With sig figs, decimalPlaces is passed on as the digit count for
        /// SignificantDigits.ToString; otherwise it builds a fixed format, e.g. 3 places gives
        /// {0:0.000} and 2.5 prints as 2.500, using the current culture's decimal separator.
        /// </summary>
        private static string FormattedDouble(bool useSigFigs, int decimalPlaces, double value)
        {
            if (useSigFigs)
            {
                return SignificantDigits.ToString(value, decimalPlaces);
            }
            return string.Format("{0:0." + new string('0', decimalPlaces) + "}", value);
        }

        /// <summary>
        /// Builds one output line from the schema fields in order, joined by the delimiter.
        /// </summary>
        private static string GetFormattedSample(T sample, List<DataField> dataSchema, List<PropertyInfo> propertyInfos, string delimiter)
        {
            List<string> strings = [];
            foreach (DataField dataField in dataSchema)
            {
                // A schema name with no property of T, such as a CustomText field's, finds none
                // here; only the CustomText case below runs without it.
                PropertyInfo propertyInfo = propertyInfos.FirstOrDefault(pInfo => pInfo.Name == dataField.Name);
                // Double and DateTime cast the boxed value directly, so the field type must match
                // the property type or the cast throws. DateTime is shifted to local time and
                // printed in the current culture's default format, and CustomText writes the
                // field's MetaData literally.
                string valueAsStr = dataField.Type switch
                {
                    FieldType.Double => FormattedDouble(dataField.IsUsingSigFigs, dataField.DecimalPlaces, (double)propertyInfo.GetValue(sample)),
                    FieldType.DateTime => ((DateTime)propertyInfo.GetValue(sample)).ToLocalTime().ToString(),
                    FieldType.Object => GetStringFromObjectProp(propertyInfo, sample, delimiter, dataSchema),
                    FieldType.CustomText => dataField.MetaData,
                    _ => propertyInfo.GetValue(sample).ToString(),
                };
                strings.Add(valueAsStr);
            }
            return string.Join(delimiter, strings);
        }

        /// <summary>
        /// ViscosityList and EffluxTimeList expand into several delimited columns using their own
        /// schema entry, Method writes only its Name, and any other Object field becomes an empty
        /// string.
        /// </summary>
        private static string GetStringFromObjectProp(PropertyInfo prop, T sample, string delimeter, List<DataField> dataSchema)
        {
            if (prop.Name is "ViscosityList" or "EffluxTimeList")
            {
                List<double> propertyDoubles = (List<double>)prop.GetValue(sample, null);
                DataField schema = dataSchema.First(x => x.Name == prop.Name);
                return BuildStringFromList(propertyDoubles, delimeter, schema);
            }
            if (prop.Name == "Method")
            {
                return ((MethodModel)prop.GetValue(sample, null)).Name;
            }
            return "";
        }

        /// <summary>
        /// Maps schema names to public properties of T, case-sensitively and in schema order; names
        /// with no property are dropped rather than raising.
        /// </summary>
        private static List<PropertyInfo> GetUserDefinedPropertyInfos(List<DataField> dataFields)
        {
            List<PropertyInfo> properties = [];
            foreach (DataField dataField in dataFields)
            {
                PropertyInfo prop = typeof(T).GetProperty(dataField.Name);
                if (prop != null)
                {
                    properties.Add(prop);
                }
            }
            return properties;
        }

        /// <summary>
        /// Opens the database named in the connection at its IP address and returns the query
        /// object's success flag.
        /// </summary>
        private bool Connect()
        {
            return databaseQuery.Connect(connection.DatabaseName, connection.IpAddress);
        }

    }
}
