/*
 * One-way converter that maps true to Visible and false to Collapsed, which gives up layout space;
 * a value that is not a bool makes the cast throw.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FlowHubGUI.Converters;

public class BoolToVisible : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return (bool)value ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
