/*
 * Formats one grid cell. The two list fields show as many values as their Determinations, passed
 * as the converter parameter; any other value passes through.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace FlowHubGUI.Converters;

public class GridViewSubConverter : IValueConverter
{
    private readonly string dataField;

    public GridViewSubConverter(string dataField)
    {
        this.dataField = dataField;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (dataField is "ViscosityList" or "EffluxTimeList" && value is List<double> values)
        {
            return string.Join(", ", values.Take((int)parameter));
        }
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
