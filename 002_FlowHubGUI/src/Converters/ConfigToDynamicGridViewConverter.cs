/*
 * Builds a GridView at binding time from a collection of Column objects, adding one GridViewColumn
 * per entry and styling the headers from the application's resources.
 */
using FlowHubGUI.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Converters;
using System.Windows.Data;

namespace FlowHubGUI.Converters;

/// <summary>
/// Class for creating a dynamic gridview based on the Config
/// </summary>
public class ConfigToDynamicGridViewConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Any other value, including null, returns Binding.DoNothing, which leaves the target's
        // current view unchanged.
        var collection = value as ObservableCollection<Column>;

        if (collection is not null)
        {
            var gridView = new GridView();

            foreach (var column in collection)
            {
                // Each cell binds to the property named by column.DataField through a
                // GridViewSubConverter, which also receives the column's Determinations as its
                // parameter.
                var binding = new Binding(column.DataField)
                {
                    Converter = new GridViewSubConverter(column.DataField),
                    ConverterParameter = column.Determinations
                };

                var gridViewColumn = new GridViewColumn()
                {
                    Header = column.Header,
                    DisplayMemberBinding = binding,
                };
                gridView.Columns.Add(gridViewColumn);
            }

            // The header style comes from the DarkThemeGridViewColumnHeader application resource
            // and is looked up each time a view is built.
            Style columnHeaderStyle = (Style)System.Windows.Application.Current.Resources["DarkThemeGridViewColumnHeader"];
            
            gridView.ColumnHeaderContainerStyle = columnHeaderStyle;



            return gridView;


        }

        return Binding.DoNothing;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
