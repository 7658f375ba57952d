/*
 * One tray row; a new entry has position 1, no name, is not a check standard and has a KnownKV of
 * 1.0.
 */
using NetCoreUtils.Bindable;

namespace FlowHubGUI.Model;

public class TrayEntry : ObservableObject
{
    public bool IsCheckStandard { get; set; } = false;
    public double KnownKV { get; set; } = 1.0;
    public int Position { get; set; } = 1;
    public string SampleName { get; set; } = "";
}
