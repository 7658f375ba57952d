/*
 * Polls each configured instrument for samples newer than its stored last-retrieved time, appends
 * the formatted results to that instrument's output file and advances the stored time, then
 * optionally pairs low- and high-temperature samples into viscosity index rows. Run loads the
 * last-retrieved record first and only then asks the settings file to load. IterateInstruments is
 * reached only through the callback the constructor registers with that settings file, so
 * lastRetrieved must already be set when settings arrive. Each instrument adds its VI candidates
 * to the shared matching lists, and once all are done the lists are paired and written to the VI
 * CSV.
 */
using FlowHubCommon.Instrument;
using Cannonlog;
using System.Reflection;
using System.Text;
using FlowHubCommon.Models;

namespace ResultsRetrieval
{
    public class PollInstruments
    {
        private const string fullBlackListPath = "c:\\ProgramData\\DaldaTec\\FlowHub\\BlackList.json";
        private const string fullLastRetrievedFilePath = "c:\\ProgramData\\DaldaTec\\FlowHub\\LastRetrieved.json";
        private const string fullSettingsFilePath = "c:\\ProgramData\\DaldaTec\\FlowHub\\Settings.json";
        private readonly FlowHubCommon.SettingsFile settingsFile;
        private FlowHubCommon.Models.BlackList blackList;
        private FlowHubCommon.BlackListFile blackListFile;
        private FlowHubCommon.Models.LastRetrieved lastRetrieved;
        private FlowHubCommon.LastRetrievedFile lastRetrievedFile;
        private FlowHubCommon.Models.Settings settings;

        public List<FlowHubCommon.Models.VIModel> AllMatches { get; set; } = new List<FlowHubCommon.Models.VIModel>();
        /// <summary>
        /// These lists grow with each instrument's results during one pass and are never cleared
        /// here; they start empty only because each poll cycle builds a fresh PollInstruments.
        /// </summary>
        public List<FlowHubCommon.Models.SamplesToMatch> MatchingSetAtHighTemp { get; set; } = new List<FlowHubCommon.Models.SamplesToMatch>();
        public List<FlowHubCommon.Models.SamplesToMatch> MatchingSetAtLowTemp { get; set; } = new List<FlowHubCommon.Models.SamplesToMatch>();
        public FlowHubCommon.VIHelper VIHelper { get; set; } = new FlowHubCommon.VIHelper();

        /// <summary>
        /// Registers IterateInstruments as the settings-load callback and loads the blacklist once;
        /// lastRetrieved stays unset until Run is called.
        /// </summary>
        public PollInstruments()
        {
            settingsFile = new(fullSettingsFilePath);
            settingsFile.SubscribeToOnLoadSettings(x =>
            {
                IterateInstruments(x);
            });

            blackListFile = new(fullBlackListPath);
            blackList = blackListFile.LoadBlackList();
        }
        /// <summary>
        /// Returns the stored time for instrumentId. An unknown instrument gets an entry with the
        /// fixed early date below, so every sample is requested. Adding the entry to the list, not
        /// just returning the date, is what lets UpdateLastRetrieved later find it with First.
        /// </summary>
        public DateTime GetLastRetrievedDate(string instrumentId, InstrumentTypes instType)
        {
            Log.Info("Attempting to get last retrieved date from " + instrumentId + "...");

            if (!lastRetrieved.LastRetrievedList.Any(info => info.Name == instrumentId))
            {
                Log.Warn("Could not find last retrieved information for " + instrumentId + ".  Getting all samples from instrument.");
                lastRetrieved.LastRetrievedList.Add(new LastRetrievedInfo() { Name = instrumentId, InstrumentType = instType, DateTime = new DateTime(2000, 1, 1) });
            }

            return lastRetrieved.LastRetrievedList.First(info => info.Name == instrumentId).DateTime;
        }
        /// <summary>
        /// Returns false without loading settings when the last-retrieved record cannot be loaded;
        /// otherwise it loads settings, the step the constructor's callback listens to.
        /// </summary>
        public bool Run()
        {
            lastRetrievedFile = new(fullLastRetrievedFilePath);

            lastRetrieved = lastRetrievedFile.LoadLastRetrieved();
            if (lastRetrieved == null)
            {
                return false;
            }

            settingsFile.LoadSettings();
            return true;
        }

        /// <summary>
        /// Builds one header row with every name followed by the delimiter, the last included, and
        /// a closing newline. The two list fields expand to one numbered column per determination:
        /// with Determinations 3 and delimiter ",", EffluxTimeList gives
        /// "EffluxTime1,EffluxTime2,EffluxTime3,", and with 0 it adds nothing.
        /// </summary>
        private static string GenerateHeaders(string delimeter, List<DataField> fields)
        {
            StringBuilder stringBuilder = new();

            foreach (DataField field in fields)
            {
                if (field.Name == "EffluxTimeList") // API bug
                {
                    StringBuilder effBuilder = new();

                    for (int i = 1; i <= field.Determinations; i++)
                    {
                        effBuilder.Append($"EffluxTime{i}");
                        effBuilder.Append($"{delimeter}");
                    }

                    stringBuilder.Append(effBuilder);
                }
                else if (field.Name == "ViscosityList") // API bug
                {
                    StringBuilder viscBuilder = new();

                    for (int i = 1; i <= field.Determinations; i++)
                    {
                        viscBuilder.Append($"Viscosity{i}");
                        viscBuilder.Append($"{delimeter}");
                    }

                    stringBuilder.Append(viscBuilder);
                }
                else
                {
                    stringBuilder.Append($"{field.Name}{delimeter}");
                }
            }
            stringBuilder.Append('\n');

            if (stringBuilder.Length == 0)
            {
                return "";
            }
            else
            {
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Returns the first schema whose instrument type matches, or a freshly constructed
        /// InstrumentDataFields when none does, so callers never receive null from here.
        /// </summary>
        private static InstrumentDataFields GetDataSchema(Settings settings, InstrumentTypes instrumentType)
        {
            InstrumentDataFields schema = new InstrumentDataFields();

            if (settings.DataSchemas.Any(schema => schema.InstrumentType == instrumentType))
            {
                schema = settings.DataSchemas.First(schema => schema.InstrumentType == instrumentType);
            }

            return schema;
        }
        private static bool OutputSamplesToFile(string fullOutputFilePath, string formattedSamples, string headers, List<string> fields)
        {
            Log.Info("Attempting to output to file...");
            Log.Info("FilePath: " + fullOutputFilePath);

            return SamplesOutput.AppendToFile(fullOutputFilePath, formattedSamples, headers, fields);

        }
        /// <summary>
        /// Writes one row per VI match, adding the column header only when the file does not yet
        /// exist, and does nothing when no file name is set. The blacklist saved afterwards is the
        /// parameter handed back by FindMatches, not the field. Any exception, including a failed
        /// save, is logged and not rethrown.
        /// </summary>
        private void CreateVIMatchCSV(BlackList blackList)
        {
            try
            {
                string? fullPath = settings.VISettings.VIFileName;
                if (fullPath == null) { return; }
                StringBuilder csv = new StringBuilder();
                if (!File.Exists(fullPath))
                {
                    csv.AppendLine("Sample ID, Viscosity At 40, Viscosity At 100, Requested Temp, Viscosity At Requested, Viscosity Index");
                    foreach (VIModel v in AllMatches)
                    {
                        csv.AppendLine($"{v.SampleName},{v.ViscAt40},{v.ViscAt100},{v.RequestedTemp},{v.ViscAtRequested},{v.ViscosityIndex}");
                    }
                    File.WriteAllText(fullPath, csv.ToString());
                }
                else
                {
                    foreach (VIModel v in AllMatches)
                    {
                        csv.AppendLine($"{v.SampleName},{v.ViscAt40},{v.ViscAt100},{v.RequestedTemp},{v.ViscAtRequested},{v.ViscosityIndex}");
                    }
                    File.AppendAllText(fullPath, csv.ToString());
                }

                blackListFile.SaveBlackList(blackList);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to save VIMatch csv {ex}");
            }
        }
        /// <summary>
        /// Processes one instrument from its stored last-retrieved time. Every failure returns
        /// before UpdateLastRetrieved, so the stored time does not advance and the same samples are
        /// requested again next cycle.
        /// </summary>
        private void IterateInstrument(Settings settings, InstrumentConnection conn)
        {
            this.settings = settings;

            DateTime lastRetrievedDate = GetLastRetrievedDate(conn.Name, conn.InstrumentType);
            IInstrument instrument = InstrumentFactory.Create(conn);
            Log.Info($"Instrument Type: {conn.InstrumentType}");
            InstrumentDataFields dataSchema = GetDataSchema(settings, conn.InstrumentType);

            bool isVIEnabled = settings.VISettings.IsEnabled;

            ProcessResults results = instrument.ProcessInstrument(lastRetrievedDate, dataSchema.DataFields, dataSchema.Delimiter,
                                                                  isVIEnabled, blackList, settings);

            if (!results.IsSuccess)
            {
                Log.Info("Error processing instrument " + conn.Name);
                return;
            }

            // Candidates are only collected here; pairing waits until every instrument has run, so
            // samples from different instruments can be paired.
            if (isVIEnabled)
            {
                MatchingSetAtHighTemp.AddRange(results.SamplesAt100);
                MatchingSetAtLowTemp.AddRange(results.SamplesAt40);
            }

            string fileLocation = dataSchema.NetworkFileName;

            // Only the first bracketed token is examined, compared case-insensitively:
            // "out\[instrumentSerialNumber].txt" with serial "A12" becomes "out\A12.txt". Replace
            // uses the token as written, so its casing always matches.
            if (fileLocation.Contains('[') && fileLocation.Contains(']'))
            {
                int startIndex = fileLocation.IndexOf("[") + 1;
                int endIndex = fileLocation.IndexOf("]", startIndex);
                string placeHolder = fileLocation.Substring(startIndex, (endIndex - startIndex));
                if (placeHolder.ToLower() == "instrumentserialnumber")
                {
                    Log.Info("Filename contains [InstrumentSerialNumber]");
                    Log.Info("Changing to " + results.InstrumentSerialNumber);
                    string placeHolderBrackets = "[" + placeHolder + "]";
                    fileLocation = fileLocation.Replace(placeHolderBrackets, results.InstrumentSerialNumber);
                }
            }

            Log.Info("network file location: " + fileLocation);

            string headers = "";
            if (dataSchema.ShowHeaders)
            {
                headers = GenerateHeaders(dataSchema.Delimiter, dataSchema.DataFields);
            }

            // These property names let SamplesOutput recognise an existing header line by whether
            // it contains any of them; UltraVis uses UltraVisSample and every other type
            // CAV5Sample.
            List<PropertyInfo> properties;
            if (dataSchema.InstrumentType == InstrumentTypes.UltraVis)
            {
                properties = typeof(UltraVisSample).GetProperties().ToList();
            }
            else
            {
                properties = typeof(CAV5Sample).GetProperties().ToList();
            }

            var sampleFieldNames = new List<string>();

            foreach (PropertyInfo property in properties)
            {
                sampleFieldNames.Add(property.Name);
            }

            if (!OutputSamplesToFile(fileLocation, results.FormattedOutput, headers, sampleFieldNames))
            {
                Log.Error("Output to file for " + conn.Name + " failed.");
                return;
            }

            // Reached only after the append succeeded, so the stored time never moves past samples
            // that were not written.
            if (!UpdateLastRetrieved(results.LastRetrievedDate, conn.Name))
            {
                Log.Error("Updating last retrieved file for " + conn.Name + " failed.");
                return;
            }
        }
        private void IterateInstruments(Settings settings)
        {
            this.settings = settings;

            foreach (var conn in settings.InstrumentConnections)
            {
                IterateInstrument(settings, conn);
            }

            if (settings.VISettings.IsEnabled)
            {
                AllMatches = VIHelper.FindMatches(MatchingSetAtHighTemp, MatchingSetAtLowTemp, true, settings, out BlackList blackList);
                CreateVIMatchCSV(blackList);
            }


        }
        /// <summary>
        /// The entry exists because GetLastRetrievedDate added it earlier in the same pass. The
        /// whole record is then saved, and the save result becomes this method's result.
        /// </summary>
        private bool UpdateLastRetrieved(DateTime newLastRetrievedDate, string instrumentName)
        {
            Log.Info("Attempting to update last retrieved...");

            lastRetrieved.LastRetrievedList.First(instrument => instrument.Name == instrumentName).DateTime = newLastRetrievedDate;

            return lastRetrievedFile.SaveLastRetrieved(lastRetrieved);
        }
    }
}
