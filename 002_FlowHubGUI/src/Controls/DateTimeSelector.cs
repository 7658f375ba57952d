/*
 * Picks a local date, hour and minute, and hands the moment back in UTC.
 */
using System;
using System.Windows.Controls;

namespace FlowHubGUI.Controls;

public class DateTimeSelector : UserControl
{
    private readonly DatePicker date = new();
    private readonly TextBox hour = new() { Width = 30 };
    private readonly TextBox minute = new() { Width = 30 };

    public DateTimeSelector()
    {
        StackPanel panel = new() { Orientation = Orientation.Horizontal };
        panel.Children.Add(new Label { Content = Properties.Resources.Date });
        panel.Children.Add(date);
        panel.Children.Add(new Label { Content = Properties.Resources.Hour });
        panel.Children.Add(hour);
        panel.Children.Add(new Label { Content = Properties.Resources.Minute });
        panel.Children.Add(minute);
        Content = panel;
    }

    public void SetDateTime(DateTime dateTime)
    {
        date.SelectedDate = dateTime.Date;
        hour.Text = dateTime.Hour.ToString();
        minute.Text = dateTime.Minute.ToString();
    }

    /// <summary>
    /// An hour or minute that is not a number counts as 0.
    /// </summary>
    public DateTime GetDateTimeUTC()
    {
        int.TryParse(hour.Text, out int hours);
        int.TryParse(minute.Text, out int minutes);
        DateTime local = (date.SelectedDate ?? DateTime.Today).Date.AddHours(hours).AddMinutes(minutes);
        return DateTime.SpecifyKind(local, DateTimeKind.Local).ToUniversalTime();
    }
}
