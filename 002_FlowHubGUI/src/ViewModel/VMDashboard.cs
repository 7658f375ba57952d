/*
 * Backs the dashboard screen: loading settings fills the instrument list, picks the first
 * instrument and takes that instrument type's data schema to decide which fields become columns.
 * GetSamplesFromDB tests the selected instrument and connects to its MongoDB database. It then
 * builds a query narrowed by time span, check-standard flag and name, counts it, orders it newest
 * first and pulls one page, which is rounded per the schema for display. CreateCSVString reuses
 * the unpaged ordered query from the last fetch to write every matching sample as delimited text.
 * It therefore needs GetSamplesFromDB to have run first and succeeded, and both paths read the
 * shared settings and ActiveInstrument state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Timers;
using System.Windows;
using Cannonlog;
using Database;
using FlowHubCommon;
using FlowHubCommon.Models;
using FlowHubGUI.Model;
using NetCoreUtils.Bindable;

namespace FlowHubGUI.ViewModel
{
    public class VMDashboard : ObservableObject
    {
        /// <summary>
        /// These strings are both the choices listed in TimeSpanOptions and the values compared in
        /// UpdateTimeSpanSelection and GetTimeSelection, so editing one text changes both.
        /// </summary>
        private const string timeSpanAll = "All";
        private const string timeSpanHours = "Hours";
        private const string timeSpanRange = "Date Range";

        private readonly VMInstruments vMInstruments;
        /// <summary>
        /// Set only through UpdateInstruments and ReloadDataFields; the constructor reads it right
        /// after LoadSettings, so the subscribed callback must have assigned it by then.
        /// </summary>
        private Settings settings = null!;

        public ObservableCollection<DataField> ActiveDataFields { get; set; } = new ObservableCollection<DataField>();

        public Bindable<InstrumentTypes> ActiveInstrument { get; } =
            new(InstrumentTypes.None);

        /// <summary>
        /// The whole filtered result, newest first and without paging; the export walks this, not
        /// just the visible page.
        /// </summary>
        public IQueryable<DashboardSample>? AllQSamplesOrdered { get; set; }

        /// <summary>
        /// Will hold all the samples in CSV form only using the columns defined in columnConfig.
        /// This string is ready to be exported to file.
        /// </summary>
        public StringBuilder CSVExportStringBuilder { get; set; } = new();

        public ObservableCollection<Column>? ColumnConfig { get; set; }
        public List<DashboardSample> DashboardSamples { get; set; } = new();
        public DashboardSettings DashboardSettings { get; set; } = new();
        public Bindable<Visibility> DateTimeSelectorVisibility { get; } = new(Visibility.Hidden);
        /// <summary>
        /// FirstSample and LastSample hold the 1-based range of rows shown on the current page.
        /// </summary>
        public Bindable<int> FirstSample { get; set; } = new(0);
        public ObservableCollection<string> InstrumentNames { get; set; } = new();
        public ObservableCollection<InstrumentConnection> Instruments { get; set; } = new();
        public Bindable<int> LastSample { get; set; } = new(1);
        public Bindable<int> MaxPage { get; set; } = new(10);
        public Bindable<int> NumberOfSamples { get; set; } = new(0);

        public Bindable<int> PageNumber { get; set; } = new(1);
        public ObservableCollection<int> PerPageOptions { get; set; } = new();
        /// <summary>
        /// Ends up holding the paged query after SetSamplesAndGetCount.
        /// </summary>
        public IQueryable<DashboardSample>? QSamples { get; set; }

        public ObservableCollection<DashboardSample> SampleOutput { get; set; } = new();

        public Bindable<string> SelectedInstrumentName { get; set; } = new(string.Empty);

        public ObservableCollection<string> TimeSpanOptions { get; set; } = new();

        public VMDashboard(VMInstruments vMInstruments, SettingsFile settingsFile)
        {
            this.vMInstruments = vMInstruments;

            // Subscribing before LoadSettings lets the first load reach UpdateInstruments, which
            // fills Instruments and the data fields.
            settingsFile.SubscribeToOnLoadSettings(x => UpdateInstruments(x));
            settingsFile.LoadSettings();

            SetSelectedInstrumentToFirst();
            // ActiveDataFields was filled while settings loaded, so the initial columns already
            // match the loaded schema.
            ColumnConfig = GetAllColumns(ActiveDataFields);

            // Besides the option lists, these calls set the defaults of 100 samples per page and
            // the "All" time span.
            PerPageOptions = PopulatePageOptions();
            TimeSpanOptions = PopulateTimeSpanOptions();
        }

        public void CreateCSVString()
        {
            // A fresh builder drops any earlier export, so when the active instrument has no
            // schema the result is empty.
            CSVExportStringBuilder = new StringBuilder();

            if (!settings.DataSchemas.Any(inst => inst.InstrumentType == ActiveInstrument.Unboxed))
            {
                return;
            }

            InstrumentDataFields dataSchema = settings.DataSchemas.First(inst => inst.InstrumentType == ActiveInstrument.Unboxed);

            // Headers are written before the rows; ReplaceHeaderWithList only finds something to
            // expand when this header line exists.
            if (DashboardSettings.IncludeHeadersInCustom.Unboxed)
            {
                GenerateCSVHeaders(dataSchema.Delimiter);
            }

            GetFormattedSamplesAndAppendToSB(dataSchema);

            // Runs last because it rewrites text already in the builder.
            ReplaceHeaderWithList(dataSchema);
        }

        public void GetSamplesFromDB()
        {
            // A null query, from a missing instrument or failed connection, resets counts and
            // pages to their defaults.
            IQueryable<DashboardSample>? tempQSamples = GetSamplesFromInstrument();
            SetSamplesAndGetCount(tempQSamples);
            ModifyDashboardOutput();
        }

        public void ModifyDashboardOutput()
        {
            SampleOutput.Clear();
            ColumnConfig = GetAllColumns(ActiveDataFields);
            NotifyPropertyChanged(nameof(ColumnConfig));

            // Without a schema for the active instrument the samples are left as they are; otherwise
            // they are rounded in place, so DashboardSamples holds the formatted values afterwards.
            List<DashboardSample> formattedSamples = CreateFormattedSamples(settings.DataSchemas, DashboardSamples);

            // Index of the first shown row, for example page 3 at 100 per page gives 3*100-100+1 =
            // 201.
            FirstSample.Unboxed = PageNumber.Unboxed * DashboardSettings.SamplesPerPage.Unboxed - DashboardSettings.SamplesPerPage.Unboxed + 1;

            int i = 0;
            foreach (DashboardSample sample in formattedSamples)
            {
                SampleOutput.Add(sample);
                i++;
            }

            // With 37 samples on that page LastSample is 201+37-1 = 237; an empty page gives
            // FirstSample-1.
            LastSample.Unboxed = FirstSample.Unboxed + i - 1;
        }

        public void PageChangeClicked(int page)
        {
            // The argument is only logged; the fetch reads PageNumber, so that must already hold
            // the new page.
            Log.Info($"Page Changed: {page}");
            GetSamplesFromDB();
        }

        public void UpdateInstrumentType()
        {
            // An unknown name leaves the active instrument and its fields unchanged.
            InstrumentConnection? connection =
                settings.InstrumentConnections.FirstOrDefault(x => x.Name == SelectedInstrumentName.Unboxed);
            if (connection == null)
            {
                return;
            }
            ActiveInstrument.Unboxed = connection.InstrumentType;
            UpdateInstrumentDataFields();
        }

        public void UpdateTimeSpanSelection()
        {
            // All three flags are cleared first so at most one is true; an unrecognised selection
            // leaves all of them false.
            DashboardSettings.TimeSpanRangeSelected.Unboxed = false;
            DashboardSettings.TimeSpanHoursSelected.Unboxed = false;
            DashboardSettings.TimeSpanAllSelected.Unboxed = false;

            switch (DashboardSettings.TimeSpanSelection.Unboxed)
            {
                case timeSpanRange:
                    DashboardSettings.TimeSpanRangeSelected.Unboxed = true;
                    break;

                case timeSpanAll:
                    DashboardSettings.TimeSpanAllSelected.Unboxed = true;
                    break;

                case timeSpanHours:
                    DashboardSettings.TimeSpanHoursSelected.Unboxed = true;
                    break;
            }
        }

        /// <summary>
        /// Always emits exactly Determinations slots separated by the schema delimiter, with none
        /// after the last. Missing values leave empty slots and extra values are dropped. For
        /// example, 3 determinations, values [1.2, 3.4], 2 decimals and ";" give "1.20;3.40;".
        /// </summary>
        private static string BuildStringFromList(List<double> inputList, string propName, InstrumentDataFields dataSchema)
        {
            // Throws when the schema has no field of this name.
            DataField dataField = dataSchema.DataFields.First(x => x.Name == propName);

            StringBuilder stringBuilder = new();

            for (int i = 0; i < dataField.Determinations; i++)
            {
                if (i < inputList.Count)
                {
                    string formattedDouble = FormattedDouble(dataField.IsUsingSigFigs, dataField.DecimalPlaces, inputList[i]);
                    stringBuilder.Append(formattedDouble);
                }
                if (i < dataField.Determinations - 1)
                {
                    stringBuilder.Append($"{dataSchema.Delimiter}");
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// The fixed-decimal branch builds a custom format such as "{0:0.00}" for 2 places, turning
        /// 3.14159 into "3.14"; it uses the current culture, which double.Parse also uses when
        /// reading the text back.
        /// </summary>
        private static string FormattedDouble(bool isUsingSigFigs, int decimalPlaces, double value)
        {
            if (isUsingSigFigs)
            {
                return SignificantDigits.ToString(
                    value,
                    decimalPlaces
                    );
            }
            else
            {
                return string.Format("{0:0." + new string('0', decimalPlaces) + "}", value);
            }
        }

        /// <summary>
        /// The header is padded with a space on each side; ReplaceHeaderWithList matches on that
        /// padding, so it must stay.
        /// </summary>
        private static ObservableCollection<Column> GetAllColumns(ObservableCollection<DataField> dataFields)
        {
            ObservableCollection<Column> columns = new();

            foreach (var df in dataFields)
            {
                columns.Add(new Column{DataField = df.Name, Header = " " + df.Name + " ", Determinations = df.Determinations});
            }
            return columns;
        }

        /// <summary>
        /// Checks run in a fixed order, and the first match decides the text. A column name with no
        /// matching property, or a null value, gives "-", and TimeCompleted is shown in local time.
        /// Doubles are formatted per their schema field, method models by their Name, and the two
        /// list fields expand to several delimited cells. Anything else uses ToString.
        /// </summary>
        private static string GetColumnValue(PropertyInfo? prop, DashboardSample sample, InstrumentDataFields schema)
        {
            if (prop == null)
            {
                return "-";
            }

            if (prop.GetValue(sample, null) == null) //if the value for the property is null just return "-"
            {
                return "-";
            }

            if (prop.Name == "TimeCompleted")
            {
                DateTime localDate = sample.TimeCompleted.ToLocalTime();
                return localDate.ToShortDateString() + " " + localDate.ToLongTimeString();
            }

            if (prop.PropertyType == typeof(double))
            {
                // A double property must have a schema field of the same name, or First throws.
                DataField dataField = schema.DataFields.First(x => x.Name == prop.Name);

                double value = (double)prop.GetValue(sample, null)!;

                return FormattedDouble(dataField.IsUsingSigFigs, dataField.DecimalPlaces, value);
            }
            if (prop.PropertyType == typeof(MethodModel))
            {
                return ((MethodModel)prop.GetValue(sample, null)!).Name;
            }
            if (prop.Name == "ViscosityList")
            {
                return BuildStringFromList((List<double>)prop.GetValue(sample, null)!, "ViscosityList", schema);
            }
            if (prop.Name == "EffluxTimeList")
            {
                return BuildStringFromList((List<double>)prop.GetValue(sample, null)!, "EffluxTimeList", schema);
            }

            return prop.GetValue(sample, null)!.ToString() ?? " ";
        }

        /// <summary>
        /// Changes the passed sample in place and returns the same instance. Only properties named
        /// in the schema are touched. Double fields are rounded by formatting and parsing back, so
        /// 1.23456 at 2 decimals stores 1.23. The cast requires those properties to be doubles.
        /// </summary>
        private static DashboardSample GetFormattedSample(DashboardSample sample, List<DataField> dataSchema, List<PropertyInfo> propertyInfos)
        {
            foreach (PropertyInfo propInfo in propertyInfos)
            {
                DataField? dataField = dataSchema.FirstOrDefault(df => df.Name == propInfo.Name);

                if (dataField == null)
                {
                    continue;
                }

                if (dataField.Type == DataField.FieldType.Double)
                {
                    string formattedDouble = FormattedDouble(dataField.IsUsingSigFigs, dataField.DecimalPlaces, (double)propInfo.GetValue(sample)!);
                    propInfo.SetValue(sample, double.Parse(formattedDouble));
                }

                // This is a separate check from the Double case, so a field is handled as DateTime
                // or as one of the lists, never both.
                if (dataField.Type == DataField.FieldType.DateTime)
                {
                    DateTime temp = ((DateTime)propInfo.GetValue(sample)!).ToLocalTime();
                    propInfo.SetValue(sample, temp);
                }
                else if (dataField.Name == "ViscosityList" || dataField.Name == "EffluxTimeList")
                {
                    List<double> tempList = (List<double>)propInfo.GetValue(sample)!;
                    List<double> roundedList = new();
                    for (int i = 0; i < tempList.Count; i++)
                    {
                        string formattedDouble = FormattedDouble(dataField.IsUsingSigFigs, dataField.DecimalPlaces, tempList[i]);
                        roundedList.Add(double.Parse(formattedDouble));
                    }

                    // A new rounded list replaces the original rather than editing it.
                    propInfo.SetValue(sample, roundedList);
                }
            }

            return sample;
        }

        private List<DashboardSample> CreateFormattedSamples(List<InstrumentDataFields> dataSchemas, List<DashboardSample> samples)
        {
            InstrumentDataFields? dataSchema = dataSchemas.FirstOrDefault(inst => inst.InstrumentType == ActiveInstrument.Unboxed);
            if (dataSchema == null)
            {
                return samples;
            }

            // Reflection is done once per call and shared by every sample.
            List<PropertyInfo> properties = typeof(DashboardSample).GetProperties().ToList();

            List<DashboardSample> formattedSamples = new List<DashboardSample>();

            foreach (DashboardSample sample in samples)
            {
                DashboardSample formattedSample = GetFormattedSample(sample, dataSchema.DataFields, properties);
                formattedSamples.Add(formattedSample);
            }

            return formattedSamples;
        }

        /// <summary>
        /// Nothing runs against the database here; each Where is added to the query and they
        /// combine as AND, with a null query passing through.
        /// </summary>
        private IQueryable<DashboardSample>? FilterByNameOrStandard(IQueryable<DashboardSample>? samples)
        {
            if (DashboardSettings.CheckStandardsOnly.Unboxed)
            {
                samples = samples?.Where(x => x.IsCheckStandard);
            }

            // An empty search text means no name filter.
            if (DashboardSettings.NameToSearch.Unboxed != "")
            {
                if (DashboardSettings.ExactNameMatch.Unboxed)
                {
                    // The exact match is case-sensitive equality.
                    samples = samples?.Where(x => x.Name == DashboardSettings.NameToSearch.Unboxed);
                }
                else
                {
                    // The loose match lowercases both sides, so "abc" finds "XABCY".
                    samples = samples?.Where(x => x.Name.ToLower().Contains(DashboardSettings.NameToSearch.Unboxed.ToLower()));
                }
            }
            return samples;
        }

        private IQueryable<DashboardSample>? FilterSamplesFromSelections(IDatabaseQuery<DashboardSample> databaseQuery)
        {
            IQueryable<DashboardSample>? tempQSamples = GetTimeSelection(databaseQuery);
            tempQSamples = FilterByNameOrStandard(tempQSamples);

            return tempQSamples;
        }

        /// <summary>
        /// Headers are joined with the schema delimiter, as the data rows are, and every header,
        /// the last included, is followed by one.
        /// </summary>
        private void GenerateCSVHeaders(string delimiter)
        {
            StringBuilder csvLine = new StringBuilder();

            foreach (Column col in ColumnConfig!)
            {
                string propName = col.Header;
                csvLine.Append(propName).Append(delimiter);
            }
            CSVExportStringBuilder.AppendLine(csvLine.ToString());
        }

        private void GetFormattedSamplesAndAppendToSB(InstrumentDataFields schema)
        {
            // ToList runs the full unpaged query again, so every matching sample is exported, not
            // only the current page.
            foreach (DashboardSample sample in AllQSamplesOrdered!.ToList())
            {
                StringBuilder lineOfSample = new();

                foreach (Column col in ColumnConfig!)
                {
                    // Each column is read by reflection through its DataField name, and every
                    // value, the last included, is followed by the delimiter.
                    string value = GetColumnValue(sample.GetType().GetProperty(col.DataField), sample, schema);
                    lineOfSample.Append(value).Append($"{schema.Delimiter}");
                }
                CSVExportStringBuilder.AppendLine(lineOfSample.ToString());
            }
        }

        private IQueryable<DashboardSample>? GetSamplesFromInstrument()
        {
            IDatabaseQuery<DashboardSample> query = DatabaseFactory.Create<DashboardSample>(DatabaseFactory.DatabaseType.MongoDB);

            InstrumentConnection? instConnect = Instruments.FirstOrDefault(x => x.Name == SelectedInstrumentName.Unboxed);

            if (instConnect == null)
            {
                Log.Error("Selected instrument does not exist in list of instruments");
                return null;
            }

            // TestInstrument receives the connection's position in Instruments.
            int instrumentIndex = Instruments.IndexOf(instConnect);

            if (!vMInstruments.TestInstrument(instrumentIndex))
            {
                Log.Error($"Could not connect to instrument {instConnect.Name}");
                return null;
            }

            try
            {
                // The visible rows are cleared before connecting, so a failed connection leaves
                // the grid empty.
                SampleOutput.Clear();
                query.Connect(instConnect.DatabaseName, instConnect.IpAddress);
                return FilterSamplesFromSelections(query);
            }
            catch (Exception e)
            {
                Log.Error($"Could not connect to the database with name: {instConnect.DatabaseName} ip: {instConnect.IpAddress}\n{e}");
                return null;
            }
        }

        private IQueryable<DashboardSample>? GetTimeSelection(IDatabaseQuery<DashboardSample> databaseQuery)
        {
            // "All" returns the unfiltered queryable and "Date Range" keeps samples strictly
            // between the two bounds.
            if (DashboardSettings.TimeSpanSelection.Unboxed == timeSpanAll)
            {
                return databaseQuery.GetQueryable();
            }
            else if (DashboardSettings.TimeSpanSelection.Unboxed == timeSpanRange)
            {
                return databaseQuery.GetQueryable().Where(x => x.TimeCompleted > DashboardSettings.FirstDateTime.Unboxed && x.TimeCompleted < DashboardSettings.LastDateTime.Unboxed);
            }
            // Any other selection is treated as hours: with 24 hours, samples completed after now
            // minus 24 hours, expressed in UTC.
            DateTime firstDateTimeFromHours = DateTime.Now.AddHours(-DashboardSettings.HoursToRetrieve.Unboxed).ToUniversalTime();

            return databaseQuery.GetQueryable().Where(x => x.TimeCompleted > firstDateTimeFromHours);
        }

        private ObservableCollection<int> PopulatePageOptions()
        {
            ObservableCollection<int> perPageOptions = new();
            perPageOptions.Add(10);
            perPageOptions.Add(100);
            perPageOptions.Add(1000);
            // 100 is the starting page size.
            DashboardSettings.SamplesPerPage.Unboxed = 100;
            NotifyPropertyChanged(nameof(DashboardSettings.SamplesPerPage));
            return perPageOptions;
        }

        private ObservableCollection<string> PopulateTimeSpanOptions()
        {
            ObservableCollection<string> options = new();
            options.Add(timeSpanAll);
            options.Add(timeSpanHours);
            options.Add(timeSpanRange);
            DashboardSettings.TimeSpanSelection.Unboxed = timeSpanAll;
            NotifyPropertyChanged(nameof(DashboardSettings.TimeSpanSelection));
            return options;
        }

        private void ReloadDataFields(Settings settings)
        {
            this.settings = settings;
            UpdateInstrumentDataFields();
            // Re-runs formatting and columns for the already fetched samples under the new schema.
            ModifyDashboardOutput();
        }

        /// <summary>
        /// Expands each list header into one header per determination; for example, 3 efflux
        /// determinations with ";" give "EffluxTime1;EffluxTime2;EffluxTime3;". The search text is
        /// the padded header plus the delimiter GenerateCSVHeaders adds, which data rows do not
        /// contain.
        /// </summary>
        private void ReplaceHeaderWithList(InstrumentDataFields dataSchema)
        {
            List<DataField> dataFields = dataSchema.DataFields;

            StringBuilder sb = new();

            if (dataFields.Any(x => x.Name == "EffluxTimeList"))
            {
                int determinationEt = dataFields.First(x => x.Name == "EffluxTimeList").Determinations;
                for (int i = 1; i <= determinationEt; i++)
                {
                    sb.Append($"EffluxTime{i}");
                    sb.Append($"{dataSchema.Delimiter}");
                }
                CSVExportStringBuilder.Replace($"EffluxTimeList {dataSchema.Delimiter}", sb.ToString());
                // Cleared so the viscosity headers do not follow the efflux ones.
                sb.Clear();
            }

            if (dataFields.Any(x => x.Name == "ViscosityList"))
            {
                int determinationV = dataFields.First(x => x.Name == "ViscosityList").Determinations;
                for (int i = 1; i <= determinationV; i++)
                {
                    sb.Append($"Viscosity{i}");
                    sb.Append($"{dataSchema.Delimiter}");
                }
                CSVExportStringBuilder.Replace($"ViscosityList {dataSchema.Delimiter}", sb.ToString());
            }
        }
        /// <summary>
        /// MaxPage stays at 1 so the pager still shows one page when nothing could be loaded. The
        /// query of an earlier fetch is dropped, so no export writes it.
        /// </summary>
        private void SetDashboardToDefaults()
        {
            NumberOfSamples.Unboxed = 0;
            DashboardSamples = new List<DashboardSample>();
            MaxPage.Unboxed = 1;
            AllQSamplesOrdered = null;
        }

        private void SetSamplesAndGetCount(IQueryable<DashboardSample>? tempQSamples)
        {
            if (tempQSamples == null)
            {
                SetDashboardToDefaults();
                return;
            }
            try
            {
                QSamples = tempQSamples;

                // Counted before ordering and paging, so this is the total match count.
                NumberOfSamples.Unboxed = QSamples.Count();

                QSamples = QSamples.OrderByDescending(x => x.TimeCompleted);
                AllQSamplesOrdered = QSamples;

                // Rows to skip, for example page 3 at 100 per page skips 200.
                int skip = DashboardSettings.SamplesPerPage.Unboxed * PageNumber.Unboxed - DashboardSettings.SamplesPerPage.Unboxed;

                QSamples = QSamples.Skip(skip)
                                   .Take(DashboardSettings.SamplesPerPage.Unboxed);

                DashboardSamples = QSamples.ToList();

                // Ceiling division: 250 samples at 100 per page gives (249/100)+1 = 3, and 0
                // samples gives (-1/100)+1 = 1 because integer division truncates toward zero.
                MaxPage.Unboxed = ((NumberOfSamples.Unboxed - 1) / DashboardSettings.SamplesPerPage.Unboxed) + 1;
            }
            catch (Exception e)
            {
                SetDashboardToDefaults();
                Log.Error($"Failed to set samples. {e}");
            }
        }

        private void SetSelectedInstrumentToFirst()
        {
            // With no connections the current selection is kept.
            string? firstName = settings.InstrumentConnections.Select(x => x.Name).FirstOrDefault();
            if (firstName == null)
            {
                return;
            }
            SelectedInstrumentName.Unboxed = firstName;
            UpdateInstrumentType();
        }

        private void UpdateInstrumentDataFields()
        {
            // Cleared first, so a missing schema leaves no fields and therefore no columns.
            ActiveDataFields.Clear();

            if (!settings.DataSchemas.Any(inst => inst.InstrumentType == ActiveInstrument.Unboxed))
            {
                return;
            }

            foreach (DataField df in settings.DataSchemas.First(inst => inst.InstrumentType == ActiveInstrument.Unboxed)
                                                     .DataFields
                                                     .Where(df => df.Type != DataField.FieldType.Image)
                                                     .ToList())
            {
                ActiveDataFields.Add(df);
            }
        }

        private void UpdateInstruments(Settings settings)
        {
            this.settings = settings;
            // Instruments is rebuilt in full, while InstrumentNames is updated in place.
            Instruments.Clear();

            // Set Instruments
            foreach (InstrumentConnection x in this.settings.InstrumentConnections)
            {
                Instruments.Add(x);
                // Adding only missing names shows a name shared by several connections once.
                if (!InstrumentNames.Contains(x.Name))
                {
                    InstrumentNames.Add(x.Name);
                }
            }

            // Remove ones that are not in the connections
            for (int i = 0; i < InstrumentNames.Count; i++)
            {
                if (!this.settings.InstrumentConnections.Select(x => x.Name).Contains(InstrumentNames[i]))
                {
                    InstrumentNames.Remove(InstrumentNames[i]);
                    // Stepping back keeps the loop from skipping the item that moved into this
                    // index.
                    i--;
                }
            }

            // Each settings load moves the selection back to the first instrument, and
            // ActiveInstrument and the data fields to its type.
            SetSelectedInstrumentToFirst();
            ReloadDataFields(settings);
        }
    }
}
