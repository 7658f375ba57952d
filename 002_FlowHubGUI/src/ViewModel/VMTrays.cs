/*
 * Turns a CSV sample sheet into a Tray and sends it to one configured instrument's database.
 * ImportCSVFile drives ParseCSVFile. ParseCSVFile finds the header columns, then checks each data
 * row through the four Check methods in a fixed order and stops at the first failing row,
 * returning its message. The resulting entries, the error text and a green tick or red cross are
 * pushed into bindable properties for the view. TransferTrayToInstrument later tests the selected
 * connection, gives the tray the lowest free Id and inserts it. The instrument lists and the
 * active instrument type come from the settings delivered through UpdateInstruments.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using CsvHelper;
using Database;
using FlowHubCommon;
using FlowHubCommon.Models;
using Cannonlog;
using FlowHubGUI.Model;
using NetCoreUtils.Bindable;

namespace FlowHubGUI.ViewModel;

public class VMTrays : ObservableObject
{
    /// <summary>
    /// Each code maps to one message template in GetErrorMessage, where the header and row
    /// arguments fill in the field name and the row.
    /// </summary>
    public enum ErrorCodes
    {
        Invalid,
        Negative,
        OutOfBounds,
        Empty,
        ExceedsMax,
        InvalidCharacter,
        DuplicateValues,
        CantOpenFile,
        NoKnownKV,
        Unknown,
    }

    /// <summary>
    /// Used only to test the chosen connection before a transfer.
    /// </summary>
    private readonly VMInstruments vMInstruments;

    /// <summary>
    /// Set by UpdateInstruments on each settings load. UpdateInstrumentType and
    /// SetSelectedInstrumentToFirst read it, so they rely on a load having happened first.
    /// </summary>
    private Settings settings;

    /// <summary>
    /// Decides the position limit used when parsing. It starts at VF (96 positions) until
    /// UpdateInstrumentType copies in the type of the selected connection.
    /// </summary>
    public Bindable<InstrumentTypes> ActiveInstrument { get; } = new(InstrumentTypes.VF);

    public Bindable<Tray> CurrentTray { get; set; } = new(new Tray());
    public Bindable<string> ErrorReason { get; set; } = new("");
    public string FullFilePath { get; set; } = "";
    public ObservableCollection<string> InstrumentNames { get; set; } = new();
    public ObservableCollection<InstrumentConnection> Instruments { get; set; } = new();
    public Bindable<string> SelectedInstrumentName { get; set; } = new("");
    /// <summary>
    /// Turned on by ImportCSVFile whenever the loaded tray has at least one entry.
    /// </summary>
    public Bindable<bool> TransferButtonVisible { get; set; } = new(false);

    /// <summary>
    /// Grid columns; each DataField names a TrayEntry property.
    /// </summary>
    public ObservableCollection<Column> TrayColumnHeaders { get; set; } = new()
    {
        new Column { DataField = "SampleName", Header = "SampleName" },
        new Column { DataField = "Position", Header = "Position" },
        new Column { DataField = "IsCheckStandard", Header = "IsCheckStandard" },
        new Column { DataField = "KnownKV", Header = "KnownKV" }
    };

    public Bindable<SolidColorBrush> VerifyValidColor { get; set; } = new(new SolidColorBrush());
    public Bindable<string> VerifyValidString { get; set; } = new("");

    /// <summary>
    /// Subscribing before LoadSettings lets the first load fill the instrument lists and the
    /// selection through UpdateInstruments.
    /// </summary>
    public VMTrays(VMInstruments vMInstruments, SettingsFile settingsFile)
    {
        this.vMInstruments = vMInstruments;
        settingsFile.SubscribeToOnLoadSettings(x => UpdateInstruments(x));

        settingsFile.LoadSettings();
    }

    /// <summary>
    /// Turns the optional IsCheckStandard cell into a bool. An empty cell means false and passes.
    /// Any non-letter character fails with InvalidCharacter. Otherwise the lower-cased word is
    /// matched, so "Yes" or "Y" give true, "No" or "F" give false, and any other word fails with
    /// Invalid.
    /// </summary>
    public static bool CheckIsCheckStandard(int row, string isCheckStandard, out bool formattedCheckStandard,
        out string errMsg)
    {
        formattedCheckStandard = false;
        errMsg = "";

        if (isCheckStandard == "")
        {
            formattedCheckStandard = false;
            return true;
        }

        var tempIsCheckStandard = isCheckStandard.ToLower();

        if (!isCheckStandard.All(char.IsLetter))
        {
            errMsg = GetErrorMessage(ErrorCodes.InvalidCharacter, "IsCheckStandard", row);
            return false;
        }

        if (tempIsCheckStandard is "yes" or "true" or "1" or "y")
        {
            formattedCheckStandard = true;
            return true;
        }

        if (tempIsCheckStandard is "no" or "false" or "f" or "0" or "")
        {
            formattedCheckStandard = false;
            return true;
        }

        errMsg = GetErrorMessage(ErrorCodes.Invalid, "IsCheckStandard", row);
        return false;
    }

    public static bool CheckKnownKV(int row, string knownKV, bool isCheckStandard, out double formattedKnownKv,
        out string errMsg)
    {
        errMsg = "";
        // Default kept when the cell is empty and the row is not a check standard.
        formattedKnownKv = 1;

        if (knownKV == "")
        {
            if (isCheckStandard)
            {
                errMsg = GetErrorMessage(ErrorCodes.NoKnownKV, "KnownKV", row);
                return false;
            }

            return true;
        }

        if (!knownKV.All(x => char.IsDigit(x) || x == '.' || x == '-'))
        {
            errMsg = GetErrorMessage(ErrorCodes.InvalidCharacter, "KnownKV", row);
            return false;
        }

        formattedKnownKv = Convert.ToDouble(knownKV, CultureInfo.InvariantCulture);

        if (formattedKnownKv <= 0)
        {
            errMsg = GetErrorMessage(ErrorCodes.Negative, "KnownKV", row);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Parses the required Position cell. "a" and "b", in either case, map to -12 and -13 and skip
    /// the range and duplicate checks. Otherwise the number must be from 1 to maxPositions: with
    /// VF's 96, "97" fails as ExceedsMax and "0" fails as Negative. It must also not already appear
    /// in currentTray, which during parsing is the tray built so far, so a repeated number fails on
    /// its second row.
    /// </summary>
    public static bool CheckPosition(int row, string position, int maxPositions, Tray currentTray,
        out int formattedPosition, out string errMsg)
    {
        errMsg = "";
        formattedPosition = 0;

        if (position == "")
        {
            errMsg = GetErrorMessage(ErrorCodes.Empty, "Position", row);
            return false;
        }

        if (position.ToLower() == "a")
        {
            formattedPosition = -12;
            return true;
        }

        if (position.ToLower() == "b")
        {
            formattedPosition = -13;
            return true;
        }

        // Only digits and '-' pass, and the '-' lets negative numbers reach the range check below.
        if (!position.All(x => char.IsDigit(x) || x == '-'))
        {
            errMsg = GetErrorMessage(ErrorCodes.InvalidCharacter, "Position", row);
            return false;
        }

        formattedPosition = Convert.ToInt32(position);

        // Writing -12 or -13 directly is accepted the same as "a" or "b"; any other value of zero
        // or below fails.
        if (formattedPosition <= 0 && formattedPosition != -12 && formattedPosition != -13)
        {
            errMsg = GetErrorMessage(ErrorCodes.Negative, "Position", row);
            return false;
        }

        if (formattedPosition > maxPositions)
        {
            errMsg = GetErrorMessage(ErrorCodes.ExceedsMax, "Position", row);
            return false;
        }

        var positionCheck = formattedPosition;
        // Compares against the entries already added, which is why ParseCSVFile passes in the tray
        // under construction.
        if (currentTray.TrayEntries.ToList().Exists(x => x.Position == positionCheck))
        {
            errMsg = GetErrorMessage(ErrorCodes.DuplicateValues, "Position", row);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Rejects only an empty name; any other text is kept unchanged.
    /// </summary>
    public static bool CheckSampleName(int row, string name, out string formattedSampleName, out string errMsg)
    {
        formattedSampleName = "";
        errMsg = "";

        if (name == "")
        {
            errMsg = GetErrorMessage(ErrorCodes.Empty, "SampleName", row);
            return false;
        }

        formattedSampleName = name;

        return true;
    }

    /// <summary>
    /// Reads the whole file into newTray, or stops at the first bad row. The file is first opened
    /// as a probe, so a locked or missing file gives a CantOpenFile message instead of an
    /// exception. On failure it returns false with errorReason set, and newTray still holds the
    /// rows accepted before the failing one.
    /// </summary>
    public static bool ParseCSVFile(string filePath, InstrumentTypes currentInstType, out Tray newTray,
        out string errorReason)
    {
        newTray = new Tray();

        if (!CanFileBeRead(filePath))
        {
            errorReason = GetErrorMessage(ErrorCodes.CantOpenFile, filePath);
            Log.Info(errorReason);
            return false;
        }

        using var reader = new StreamReader(filePath);
        using var csv = new CsvReader(reader, CultureInfo.InvariantCulture);

        // Consumes the header row. A missing SampleName or Position column ends the parse, while
        // missing optional columns come back as -1.
        var columns = FindTrayColumnHeaders(csv, out var foundAllColumns, out var errMsg);
        if (foundAllColumns == false)
        {
            errorReason = errMsg;
            return false;
        }

        // Instrument types other than ASTM and VF give 0, so every numeric position then fails as
        // exceeding the maximum.
        var maxSamplePositions = GetMaxSamplePositions(currentInstType);

        // Reads the first data row; the loop stops once a read leaves the parser with no fields.
        csv.Read();
        while (csv.Parser.Count != 0)
        {
            // The parser's own row number, so messages refer to the row as counted in the file.
            var currentRow = csv.Parser.Row;

            var rawSampleName = csv.GetField(columns.SampleNameColumn);
            var rawPosition = csv.GetField(columns.PositionColumn);
            var rawIsCheckStandard = "";
            var rawKnownKV = "";

            // Absent optional columns leave these values empty, which the checks treat as false
            // and as the default KnownKV of 1.
            if (columns.IsCheckStandardColumn != -1)
            {
                rawIsCheckStandard = csv.GetField(columns.IsCheckStandardColumn);
            }

            if (columns.KnownKvColumn != -1)
            {
                rawKnownKV = csv.GetField(columns.KnownKvColumn);
            }

            var sampleNameSuccess = CheckSampleName(currentRow, rawSampleName, out var formattedSampleName,
                out var sampleNameError);
            if (!sampleNameSuccess)
            {
                errorReason = sampleNameError;
                return false;
            }

            var positionSuccess = CheckPosition(currentRow, rawPosition, maxSamplePositions, newTray,
                out var formattedPosition, out var positionError);
            if (!positionSuccess)
            {
                errorReason = positionError;
                return false;
            }

            // IsCheckStandard is checked before KnownKV because KnownKV becomes mandatory for
            // check standards.
            var checkStandardSuccess = CheckIsCheckStandard(currentRow, rawIsCheckStandard, out var isCheckStandard,
                out var checkStandardError);
            if (!checkStandardSuccess)
            {
                errorReason = checkStandardError;
                return false;
            }

            var knownKVSuccess = CheckKnownKV(currentRow, rawKnownKV, isCheckStandard, out var formattedKnownKv,
                out var knownKVError);
            if (!knownKVSuccess)
            {
                errorReason = knownKVError;
                return false;
            }

            if (!(sampleNameSuccess & positionSuccess & checkStandardSuccess & knownKVSuccess))
            {
                errorReason = GetErrorMessage(ErrorCodes.Unknown);
                return false;
            }

            TrayEntry tray = new()
            {
                SampleName = formattedSampleName,
                IsCheckStandard = isCheckStandard,
                Position = formattedPosition,
                KnownKV = formattedKnownKv
            };

            // Adding the entry before the next read makes its position visible to the duplicate
            // check on later rows.
            newTray.TrayEntries.Add(tray);

            csv.Read();
        }

        errorReason = "";
        return true;
    }

    /// <summary>
    /// Loads a file into CurrentTray for display. TrayEntries is assigned even when parsing fails,
    /// so rows accepted before the failing one are still shown and can make the transfer button
    /// visible. Any exception, including a conversion error thrown by a check, is logged and
    /// reported as Unknown Error. In that case the tray entries are not replaced, though the name
    /// already is.
    /// </summary>
    public bool ImportCSVFile(string filePath, string trayName)
    {
        FullFilePath = filePath;
        CurrentTray.Unboxed.Name = trayName;

        // The name is changed on the unboxed tray, so the change is raised by name for the view.
        NotifyPropertyChanged("CurrentTray");
        try
        {
            var success = ParseCSVFile(FullFilePath, ActiveInstrument.Unboxed, out var tempTray, out var errorReason);
            CurrentTray.Unboxed.TrayEntries = tempTray.TrayEntries;

            TransferButtonVisible.Unboxed = CurrentTray.Unboxed.TrayEntries.Count > 0;

            NotifyPropertyChanged("TransferButtonVisible");
            NotifyPropertyChanged("CurrentTray");

            // GetVerifyValidMessage reads an empty ErrorReason as success.
            ErrorReason.Unboxed = success ? "" : errorReason;

            GetVerifyValidMessage(ErrorReason.Unboxed, out var color, out var message);
            VerifyValidColor.Unboxed = color;
            VerifyValidString.Unboxed = message;

            Log.Info(success ? "Tray Loaded Successfully" : "Tray Loading Failed: " + ErrorReason.Unboxed);

            return success;
        }
        catch (Exception err)
        {
            Log.Error(@$"Failed To Import CSV File.
{err}");
            ErrorReason.Unboxed = GetErrorMessage(ErrorCodes.Unknown);
            GetVerifyValidMessage(ErrorReason.Unboxed, out var color, out var message);
            VerifyValidColor.Unboxed = color;
            VerifyValidString.Unboxed = message;
            return false;
        }
    }

    /// <summary>
    /// Sends CurrentTray to the connection whose name is selected. The connection is first tested
    /// by its index in Instruments. Then the database is opened, the tray gets the lowest unused Id
    /// and the current local time, and it is inserted into the "trays" collection. After logging,
    /// it returns false if the name matches nothing, the test fails, no Id is free, or any database
    /// call throws.
    /// </summary>
    public bool TransferTrayToInstrument()
    {
        var database = DatabaseFactory.Create<Tray>();

        var instrumentToUse = Instruments.FirstOrDefault(x => x.Name == SelectedInstrumentName.Unboxed);
        if (instrumentToUse is null)
        {
            Log.Error("Selected instrument does not exist in list of instruments");
            return false;
        }

        var index = Instruments.IndexOf(instrumentToUse);

        if (!vMInstruments.TestInstrument(index))
        {
            Log.Error("Could not connect to instrument " + instrumentToUse.Name);
            return false;
        }

        try
        {
            database.Connect(instrumentToUse.DatabaseName, instrumentToUse.IpAddress);

            var allTrays = database.GetAllTrays();

            // -1 means every Id from 0 to 998 is already taken.
            var newTrayID = GetNewTrayId(allTrays);
            if (newTrayID == -1)
            {
                Log.Error("Could not assign an Id to the tray");
                return false;
            }

            CurrentTray.Unboxed.Id = newTrayID;
            CurrentTray.Unboxed.Datetime = DateTime.Now.ToString();

            database.InsertRecord(CurrentTray.Unboxed, "trays");

            return true;
        }
        catch (Exception err)
        {
            Log.Error(
                @$"Could not connect to the database with name: {instrumentToUse.DatabaseName} ip: {instrumentToUse.IpAddress}
{err}");
            return false;
        }
    }

    /// <summary>
    /// Copies the selected connection's type into ActiveInstrument so the next import uses its
    /// position limit; an unknown name leaves the type unchanged.
    /// </summary>
    public void UpdateInstrumentType()
    {
        var selectedInstrument =
            settings.InstrumentConnections.FirstOrDefault(x => x.Name == SelectedInstrumentName.Unboxed);
        if (selectedInstrument is null)
        {
            return;
        }

        ActiveInstrument.Unboxed = selectedInstrument.InstrumentType;
    }

    /// <summary>
    /// Opens the file and closes it at once, only to learn whether it can be read; any exception is
    /// logged and treated as unreadable.
    /// </summary>
    private static bool CanFileBeRead(string fileName)
    {
        try
        {
            using var f = File.OpenRead(fileName);
            return f.CanRead;
        }
        catch (Exception err)
        {
            Log.Error(@$"File: {fileName} cannot be opened.
{err}");
            return false;
        }
    }

    /// <summary>
    /// Reads the header row and records the index of each known column. Cells are lower-cased and
    /// have spaces removed before matching, so "Sample Name" and "SAMPLENAME" both match. Unknown
    /// headers are ignored, and a repeated header keeps the last index. When both required columns
    /// are missing, the SampleName message is the one returned, because it is assigned last.
    /// </summary>
    private static TrayColumns FindTrayColumnHeaders(CsvReader csvReader, out bool isSuccessful, out string errMsg)
    {
        Log.MethodEntry();
        isSuccessful = true;
        errMsg = "";
        var result = new TrayColumns();
        csvReader.Read();
        var numColumns = csvReader.Parser.Count;

        var foundSampleName = false;
        var foundPosition = false;
        var foundKnownKV = false;
        var foundIsCheckStandard = false;

        for (var c = 0; c < numColumns; c++)
        {
            var currentString = csvReader.GetField(c).ToLower().Replace(" ", "");
            switch (currentString)
            {
                case "samplename":
                    result.SampleNameColumn = c;
                    foundSampleName = true;
                    break;
                case "position":
                    result.PositionColumn = c;
                    foundPosition = true;
                    break;
                case "knownkv":
                    result.KnownKvColumn = c;
                    foundKnownKV = true;
                    break;
                case "ischeckstandard":
                    result.IsCheckStandardColumn = c;
                    foundIsCheckStandard = true;
                    break;
            }
        }

        if (!foundPosition)
        {
            isSuccessful = false;
            errMsg = "'Position' column not found.";
        }

        if (!foundSampleName)
        {
            isSuccessful = false;
            errMsg = "'Sample Name' column not found.";
        }

        // -1 tells ParseCSVFile to treat the column as absent.
        if (!foundKnownKV)
        {
            result.KnownKvColumn = -1;
        }

        if (!foundIsCheckStandard)
        {
            result.IsCheckStandardColumn = -1;
        }

        return result;
    }

    /// <summary>
    /// CantOpenFile puts the file path into the header argument, while Unknown ignores both
    /// arguments.
    /// </summary>
    private static string GetErrorMessage(ErrorCodes err, string header = "", int row = 0)
    {
        string message;

        switch (err)
        {
            case ErrorCodes.Invalid:
                message = $"'{header}' Invalid. Row: {row}";
                break;
            case ErrorCodes.Negative:
                message = $"'{header}' must be greater than 0. Row: {row}";
                break;
            case ErrorCodes.OutOfBounds:
                message = $"'{header}' is out of bounds. Row: {row}";
                break;
            case ErrorCodes.Empty:
                message = $"'{header}' was not entered. Row: {row}";
                break;
            case ErrorCodes.ExceedsMax:
                message = $"'{header}' exceeds the maximum value. Row: {row}";
                break;
            case ErrorCodes.InvalidCharacter:
                message = $"'{header}' contains an invalid character. Row: {row}";
                break;
            case ErrorCodes.DuplicateValues:
                message = $"'{header}' cannot have duplicate values. Row: {row}";
                break;
            case ErrorCodes.CantOpenFile:
                message = "Can't open file: " + header;
                break;
            case ErrorCodes.NoKnownKV:
                message = $"'IsCheckStandard' is true. '{header}' must be set. Row: {row}";
                break;
            case ErrorCodes.Unknown:
                message = "Unknown Error.";
                break;
            default:
                message = $"{header}' Unknown Error. Row: {row}";
                break;
        }

        return message;
    }

    /// <summary>
    /// Position limit per instrument type: ASTM 20, VF 96, any other type 0.
    /// </summary>
    private static int GetMaxSamplePositions(InstrumentTypes instType)
    {
        return instType switch
        {
            InstrumentTypes.ASTM => 20,
            InstrumentTypes.VF => 96,
            _ => 0,
        };
    }

    /// <summary>
    /// Returns the lowest Id from 0 to 998 that no existing tray uses, or 0 when there are no
    /// trays. For example, existing Ids 0, 1 and 3 give 2. Returns -1 when all 999 are taken.
    /// </summary>
    private static int GetNewTrayId(System.Collections.Generic.IEnumerable<Tray> trays)
    {
        var tempTrays = trays.ToList();
        if (tempTrays.Count <= 0)
        {
            Log.Info("No trays present");
            return 0;
        }

        for (var i = 0; i < 999; i++)
        {
            var findTray = tempTrays.FirstOrDefault(x => x.Id == i);
            if (findTray is null)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Maps an empty message to a green tick and any other text to a red X for the status
    /// indicator.
    /// </summary>
    private static void GetVerifyValidMessage(string errorMessage, out SolidColorBrush color, out string message)
    {
        if (errorMessage == "")
        {
            color = new SolidColorBrush(Colors.Green);
            message = "✔";
            return;
        }

        color = new SolidColorBrush(Colors.Red);
        message = "X";
    }

    /// <summary>
    /// Leaves the selection unchanged when the settings list no connections.
    /// </summary>
    private void SetSelectedInstrumentToFirst()
    {
        var tempMatchingInstrumentNames = settings.InstrumentConnections.Select(x => x.Name);
        var selName = tempMatchingInstrumentNames.FirstOrDefault();
        if (selName is null)
        {
            return;
        }

        SelectedInstrumentName.Unboxed = selName;
        UpdateInstrumentType();
    }

    /// <summary>
    /// Rebuilds Instruments from the new settings. InstrumentNames is updated in place instead:
    /// missing names are added, and names no longer configured are removed, walking backwards so
    /// removals don't shift the indexes still to visit. It then selects the first configured
    /// connection and its type, replacing any earlier selection.
    /// </summary>
    private void UpdateInstruments(Settings settings)
    {
        this.settings = settings;

        Instruments.Clear();

        foreach (var tempInstrument in this.settings.InstrumentConnections)
        {
            Instruments.Add(tempInstrument);
            if (!InstrumentNames.Contains(tempInstrument.Name))
            {
                InstrumentNames.Add(tempInstrument.Name);
            }
        }

        for (var i = InstrumentNames.Count - 1; i >= 0; i--)
        {
            if (!this.settings.InstrumentConnections.Select(x => x.Name)
                    .Contains(InstrumentNames[i]))
            {
                InstrumentNames.Remove(InstrumentNames[i]);
            }
        }

        SetSelectedInstrumentToFirst();
    }
}
