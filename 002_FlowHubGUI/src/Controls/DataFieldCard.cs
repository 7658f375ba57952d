/*
 * A card showing one data field by name, as the output-format lists and the drag card show it.
 * IsOverLeft tells a drop whether it lands before or after the card.
 */
using FlowHubCommon.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace FlowHubGUI.Controls;

public class DataFieldCard : UserControl
{
    public static readonly DependencyProperty DataFieldProperty =
        DependencyProperty.Register(nameof(DataField), typeof(DataField), typeof(DataFieldCard), new PropertyMetadata(new DataField()));

    public DataFieldCard()
    {
        TextBlock name = new() { Margin = new Thickness(4) };
        name.SetBinding(TextBlock.TextProperty, new Binding("DataField.Name") { Source = this });
        Content = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Background = Brushes.White, Child = name };
    }

    public DataField DataField
    {
        get => (DataField)GetValue(DataFieldProperty);
        set => SetValue(DataFieldProperty, value);
    }

    /// <summary>
    /// True while the pointer is over the left half of the card.
    /// </summary>
    public bool IsOverLeft => Mouse.GetPosition(this).X < ActualWidth / 2;
}
