/*
 * Backs the export-format editor. It keeps one Settings snapshot, handed over by the settings
 * file's load subscription, and exposes the active instrument's data-field schema through bindable
 * properties and observable collections. Each edit method finds the schema whose InstrumentType
 * equals ActiveInstrument and changes it in place. It then renumbers custom text fields, saves,
 * and on success loads again, so ReloadDataFields rebuilds every bound value from the saved state.
 * Edits return false or do nothing when the index is out of range or no schema matches the active
 * instrument. Fields are told apart by Name throughout.
 */
#region using

using Cannonlog;
using FlowHubCommon;
using FlowHubCommon.Models;
using FlowHubGUI.Model;
using NetCoreUtils.Bindable;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;

#endregion

namespace FlowHubGUI.ViewModel;

/// <summary>
/// This class is used as a View Model for the UI layer. Gets settings from the Settings class and provides
/// an interface for the UI layer to read and manipulate the Data Fields. It will also update the settings class for us
/// </summary>
public class VMOutputFormat : ObservableObject
{
    ///////////////////////////////////
    #region Properties & Private members

    readonly SettingsFile settingsFile;

    /// <summary>
    /// Only ReloadDataFields assigns this, so it stays null until the first load reaches that
    /// method; every method that reads it depends on that load having happened.
    /// </summary>
    Settings settings;

    /// <summary>
    /// Holds the same DataField objects as the active schema, in the same order, and is cleared and
    /// refilled on every reload.
    /// </summary>
    public ObservableCollection<DataField> ActiveDataFields { get; set; } = new();

    public Bindable<InstrumentTypes> ActiveInstrument { get; set; } = new(InstrumentTypes.UltraVis);

    public ObservableCollection<string> AllInstrumentTypesAsString { get; set; } = new();

    /// <summary>
    /// Lists one entry per sample property plus a custom text template. IsAvailable is false when a
    /// field of that name is already active.
    /// </summary>
    public ObservableCollection<AvailableDataField> AvailableDataFields { get; set; } = new();

    public Bindable<string> Delimiter { get; } = new("");

    public Bindable<Visibility> DeterminationPopupVisibility { get; } = new(Visibility.Hidden);

    public Bindable<Point> DragCardPosition { get; } = new(new Point(0.0, 0.0));

    public Bindable<Visibility> DragCardVisibility { get; } = new(Visibility.Collapsed);

    public Bindable<DataField> DragDataField { get; } = new(new DataField());

    /// <summary>
    /// Records which list a drag started from.
    /// </summary>
    public Bindable<ListViewType> DragListViewSource { get; } = new(ListViewType.Available);

    public Bindable<bool> IsDragging { get; } = new(false);

    public Bindable<bool> IsSigFigChecked { get; set; } = new(false);

    public Bindable<Visibility> MetaDataPopupVisibility { get; } = new(Visibility.Hidden);

    public Bindable<string> ModifyDataFieldError { get; } = new("");

    public Bindable<string> NetworkFileLocation { get; } = new("");

    public Bindable<string> NetworkFileName { get; } = new("");

    public Bindable<Visibility> PopupVisibility { get; } = new(Visibility.Hidden);

    public Bindable<string> RoundingTypeText { get; set; } = new("Decimals");

    public Bindable<string> SampleOutput { get; } = new("");

    public Bindable<string> SelectedInstrumentTypeAsString { get; set; } = new("");

    public Bindable<bool> ShowHeaders { get; } = new(false);

    #endregion


    ///////////////////////////////////
    #region Constructor & Destructor

    /// <summary>
    /// Creates a new VMOutputFormat class.
    /// </summary>
    public VMOutputFormat(SettingsFile settingsFile)
    {
        this.settingsFile = settingsFile;
        // The subscription comes before LoadSettings so that a load raised by that call can reach
        // ReloadDataFields and fill settings and the bound collections.
        settingsFile.SubscribeToOnLoadSettings(x => ReloadDataFields(x));
        settingsFile.LoadSettings();

        ActiveInstrument.OnPropertyChanged += OnActiveInstrumentChanged;

        AllInstrumentTypesAsString = new ObservableCollection<string>
        {
            "UltraVis"
        };
        // Enum ToString gives the member name, so this holds "UltraVis".
        SelectedInstrumentTypeAsString.Unboxed = ActiveInstrument.Unboxed.ToString();

        // Keeps the rounding label in step with the checkbox whenever it changes.
        IsSigFigChecked.OnPropertyChanged += SetRoundingType;
    }

    #endregion


    ///////////////////////////////////
    #region Methods

    public bool InsertDataField(int index, DataField dataField)
    {
        // Count itself is allowed and means append. The bound is taken from ActiveDataFields,
        // which mirrors the schema list after each reload.
        if (index < 0 || index > ActiveDataFields.Count)
        {
            return false;
        }

        if (!settings.DataSchemas.Any(inst => inst.InstrumentType == ActiveInstrument.Unboxed))
        {
            return false;
        }

        // The field goes into the stored schema, not the bound collection. The save and reload
        // then rebuild ActiveDataFields from it.
        settings.DataSchemas.First(inst => inst.InstrumentType == ActiveInstrument.Unboxed).DataFields.Insert(index, dataField);

        return SaveAndReloadDataFields();
    }

    public bool ModifyDataField(DataField dataField)
    {
        if (!settings.DataSchemas.Any(inst => inst.InstrumentType == ActiveInstrument.Unboxed))
        {
            return false;
        }

        InstrumentDataFields instrumentDataFields = settings.DataSchemas.First(inst => inst.InstrumentType == ActiveInstrument.Unboxed);

        // The stored field is matched by Name alone. Only the first match receives the passed
        // DecimalPlaces.
        if (!instrumentDataFields.DataFields.Any(data => data.Name == dataField.Name))
        {
            return false;
        }

        instrumentDataFields.DataFields.First(data => data.Name == dataField.Name).DecimalPlaces = dataField.DecimalPlaces;
        // This flag is set on the passed object itself, not on the stored field found above.
        dataField.IsUsingSigFigs = IsSigFigChecked.Unboxed;

        return SaveAndReloadDataFields();
    }

    public bool MoveDataField(int index, DataField dataField)
    {
        if (index < 0 || index > ActiveDataFields.Count)
        {
            return false;
        }

        if (!settings.DataSchemas.Any(inst => inst.InstrumentType == ActiveInstrument.Unboxed))
        {
            return false;
        }

        InstrumentDataFields instrumentDataFields = settings.DataSchemas.First(inst => inst.InstrumentType == ActiveInstrument.Unboxed);

        // Without a break, the last field with a matching name sets oldIndex.
        int oldIndex = -1;
        for (int i = 0; i < instrumentDataFields.DataFields.Count; i++)
        {
            if (instrumentDataFields.DataFields[i].Name == dataField.Name)
            {
                oldIndex = i;
            }
        }

        // The index counts positions before the dragged field is removed. When the field sits
        // before the target, removing it shifts the target down by one. For example, in [A,B,C,D],
        // moving A (old 0) to index 3 gives 2; after removal [B,C,D], inserting at 2 yields
        // [B,C,A,D], so A lands before D as intended.
        if (oldIndex < index)
        {
            index--;
        }

        // Every field with that name is removed before the single insert, so duplicate names
        // collapse into one.
        instrumentDataFields.DataFields.RemoveAll(data => data.Name == dataField.Name);
        instrumentDataFields.DataFields.Insert(index, dataField);

        return SaveAndReloadDataFields();
    }

    public bool RemoveDataField(DataField dataField)
    {
        if (!settings.DataSchemas.Any(inst => inst.InstrumentType == ActiveInstrument.Unboxed))
        {
            return false;
        }

        // Removes every field with this name. Renumbering on save keeps custom text names unique,
        // so one removal drops one custom field.
        settings.DataSchemas.First(inst => inst.InstrumentType == ActiveInstrument.Unboxed).DataFields.RemoveAll(data => data.Name == dataField.Name);

        return SaveAndReloadDataFields();
    }

    public void SetRoundingType()
    {
        if (IsSigFigChecked.Unboxed)
        {
            RoundingTypeText.Unboxed = "Significant Figures";
        }
        else
        {
            RoundingTypeText.Unboxed = "Decimals";
        }
    }

    public void UpdateDelimiter()
    {
        if (!settings.DataSchemas.Any(inst => inst.InstrumentType == ActiveInstrument.Unboxed))
        {
            return;
        }

        // Copies the bound delimiter into the schema; UpdateSampleOutput reads it from there after
        // the reload.
        settings.DataSchemas.First(inst => inst.InstrumentType == ActiveInstrument.Unboxed).Delimiter = Delimiter.Unboxed;

        SaveAndReloadDataFields();
    }

    public void UpdateInstrumentType()
    {
        // Any text other than "CAV5" selects UltraVis. The reload that follows uses the new
        // ActiveInstrument, so every list switches to that instrument's schema.
        if (SelectedInstrumentTypeAsString.Unboxed == "CAV5")
        {
            ActiveInstrument.Unboxed = InstrumentTypes.CAV5;
        }
        else
        {
            ActiveInstrument.Unboxed = InstrumentTypes.UltraVis;
        }

        SaveAndReloadDataFields();
    }

    public void UpdateNetworkFileName()
    {
        if (!settings.DataSchemas.Any(inst => inst.InstrumentType == ActiveInstrument.Unboxed))
        {
            return;
        }
        
        settings.DataSchemas.First(inst => inst.InstrumentType == ActiveInstrument.Unboxed).NetworkFileName = NetworkFileName.Unboxed;

        SaveAndReloadDataFields();
    }

    public void UpdateShowHeaders(bool isChecked)
    {
        if (!settings.DataSchemas.Any(inst => inst.InstrumentType == ActiveInstrument.Unboxed))
        {
            return;
        }

        // The stored value is read from ShowHeaders, not from isChecked, so the binding must have
        // written the new state before this runs.
        settings.DataSchemas.First(inst => inst.InstrumentType == ActiveInstrument.Unboxed).ShowHeaders = ShowHeaders.Unboxed;

        SaveAndReloadDataFields();
    }

    /// <summary>
    /// Classifies a property by its runtime value on a freshly built sample, not by its declared
    /// type. Enum and uint values count as Integer, other non-null values as Object, and a
    /// property whose default value is null throws NotImplementedException.
    /// </summary>
    static DataField.FieldType GetFieldType(object x) =>
        x switch
        {
            string => DataField.FieldType.String,
            int => DataField.FieldType.Integer,
            double => DataField.FieldType.Double,
            bool => DataField.FieldType.Bool,
            DateTime => DataField.FieldType.DateTime,
            Enum => DataField.FieldType.Integer,
            uint => DataField.FieldType.Integer,
            not null => DataField.FieldType.Object,
            _ => throw new NotImplementedException()
        };

    /// <summary>
    /// The Old variants use the same sample classes as the current ones. Any other instrument type
    /// throws.
    /// </summary>
    static List<PropertyInfo> GetPropertyInfos(InstrumentTypes instrumentType) =>
        instrumentType switch
        {
            InstrumentTypes.UltraVis => typeof(UltraVisSample).GetProperties().ToList(),
            InstrumentTypes.UltraVisOld => typeof(UltraVisSample).GetProperties().ToList(),
            InstrumentTypes.CAV5 => typeof(CAV5Sample).GetProperties().ToList(),
            InstrumentTypes.CAV5Old => typeof(CAV5Sample).GetProperties().ToList(),
            _ => throw new NotImplementedException()
        };

    static object GetSampleInstance(InstrumentTypes instrumentType) =>
        instrumentType switch
        {
            InstrumentTypes.UltraVis => new UltraVisSample(),
            InstrumentTypes.UltraVisOld => new UltraVisSample(),
            InstrumentTypes.CAV5 => new CAV5Sample(),
            InstrumentTypes.CAV5Old => new CAV5Sample(),
            _ => throw new NotImplementedException()
        };

    void GetAndSetAllInstrumentTypesAsString()
    {
        // Names come from the configured connections, one per distinct instrument type, and a new
        // collection object replaces the old one.
        IEnumerable<string> allInstrumentTypesAsString = settings.InstrumentConnections.Select(conn => conn.InstrumentType.ToString()).Distinct();
        AllInstrumentTypesAsString = new ObservableCollection<string>(allInstrumentTypesAsString);
    }

    void OnActiveInstrumentChanged() => 
        Log.Info("ActiveInstrument Changed");

    /// <summary>
    /// Renames custom text fields in list order. For example, [X, custom, Y, custom] become
    /// CustomText-resource + "1" and + "2". This keeps their names unique, which matters because
    /// the edit methods match fields by Name.
    /// </summary>
    void RectifyCustomTextDataFieldNames()
    {
        if (!settings.DataSchemas.Any(inst => inst.InstrumentType == ActiveInstrument.Unboxed))
        {
            return;
        }
        InstrumentDataFields instrumentDataFields = settings.DataSchemas.First(inst => inst.InstrumentType == ActiveInstrument.Unboxed);

        int index = 1;
        foreach (DataField dataField in instrumentDataFields.DataFields)
        {
            if (dataField.Type == DataField.FieldType.CustomText)
            {
                dataField.Name = $"{FlowHubGUI.Properties.Resources.CustomText}{index}";
                index++;
            }
        }
    }

    /// <summary>
    /// Order matters: ActiveDataFields must be filled before UpdateAvailableDataFields, which reads
    /// it to set IsAvailable.
    /// </summary>
    void ReloadDataFields(Settings settings)
    {
        this.settings = settings;

        UpdateInstrumentDataFields();
        UpdateAvailableDataFields(ActiveInstrument.Unboxed);
        UpdateMiscellaneous();
        UpdateSampleOutput();
    }

    bool SaveAndReloadDataFields()
    {
        // Runs before every save, so a custom text template inserted under the bare resource name
        // is stored with a number.
        RectifyCustomTextDataFieldNames();

        bool settingsFileWasSaved = settingsFile.SaveSettings(settings);

        // A failed save leaves the edit in the in-memory settings, so the bound lists are rebuilt
        // from them to keep the indices in step.
        if (settingsFileWasSaved)
        {
            settingsFile.LoadSettings();
        }
        else
        {
            ReloadDataFields(settings);
        }

        return settingsFileWasSaved;
    }

    void UpdateAvailableDataFields(InstrumentTypes instrumentType)
    {
        AvailableDataFields.Clear();

        foreach (PropertyInfo propertyInfo in GetPropertyInfos(instrumentType))
        {
            // A new sample is built for each property, so every value read is that class's
            // default.
            object sample = GetSampleInstance(instrumentType);

            DataField.FieldType fieldType = GetFieldType(propertyInfo.GetValue(sample));
            // A property already in the active schema still appears but is marked unavailable.
            bool isAvailable = !ActiveDataFields.Any(field => field.Name == propertyInfo.Name);
            DataField dataField = new () { Name = propertyInfo.Name, Type = fieldType };
            AvailableDataFields.Add(new AvailableDataField
            {
                DataField = dataField,
                IsAvailable = isAvailable
            });
        }

        // Add in custom text fields
        AvailableDataFields.Add(new AvailableDataField
        {
            DataField = new DataField { Name = FlowHubGUI.Properties.Resources.CustomText, Type = DataField.FieldType.CustomText },
            IsAvailable = true
        });
    }

    void UpdateInstrumentDataFields()
    {
        ActiveDataFields.Clear();

        if (!settings.DataSchemas.Any(inst => inst.InstrumentType == ActiveInstrument.Unboxed))
        {
            // With no schema for the active instrument, ActiveDataFields stays empty after the
            // clear above.
            return;
        }

        foreach (DataField dataField in settings.DataSchemas.First(inst => inst.InstrumentType == ActiveInstrument.Unboxed).DataFields)
        {
            ActiveDataFields.Add(dataField);
        }
    }

    void UpdateMiscellaneous()
    {
        // With no matching schema, the delimiter, file name and header bindables keep their
        // previous values.
        if (!settings.DataSchemas.Any(inst => inst.InstrumentType == ActiveInstrument.Unboxed))
        {
            return;
        }

        InstrumentDataFields instrumentDataFields = settings.DataSchemas.First(inst => inst.InstrumentType == ActiveInstrument.Unboxed);

        Delimiter.Unboxed = instrumentDataFields.Delimiter;
        NetworkFileName.Unboxed = instrumentDataFields.NetworkFileName;
        ShowHeaders.Unboxed = instrumentDataFields.ShowHeaders;
    }

    void UpdateSampleOutput()
    {
        if (!settings.DataSchemas.Any(inst => inst.InstrumentType == ActiveInstrument.Unboxed))
        {
            return;
        }
        
        InstrumentDataFields instrumentDataFields = settings.DataSchemas.First(inst => inst.InstrumentType == ActiveInstrument.Unboxed);

        // Custom text shows its MetaData, Double fields add their decimal places after '#', and
        // all others show only the name. For example, a Double named Conc with 3 places, custom
        // text with MetaData "Lab" and delimiter "," give "[ Conc #3 ] , [ Lab ]". An empty field
        // list gives an empty string.
        List<string> dataOutputs = instrumentDataFields.DataFields.Select(field => field.Type == DataField.FieldType.CustomText ? $"[ {field.MetaData} ]" : 
            field.Type == DataField.FieldType.Double ? $"[ {field.Name} #{field.DecimalPlaces} ]" : $"[ {field.Name} ]").ToList();
        string delimiter = instrumentDataFields.Delimiter;

        SampleOutput.Unboxed = string.Join($" {delimiter} ", dataOutputs);
    }

    /// <summary>
    /// Values name the two lists a drag can start from.
    /// </summary>
    public enum ListViewType
    {
        Available,
        Active
    }

    #endregion
}
