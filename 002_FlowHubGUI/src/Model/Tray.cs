/*
 * A named, numbered tray whose entries sit in an ObservableCollection, so bound lists follow added
 * and removed entries.
 */
using NetCoreUtils.Bindable;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace FlowHubGUI.Model;

public class Tray: ObservableObject
{
    public string Datetime { get; set; }
    public int Id { get; set; }
    public string Name { get; set; }
    public ObservableCollection<TrayEntry> TrayEntries { get; set; } = new();

}
