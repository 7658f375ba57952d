/*
 * Holds four integers, one for each tray entry field, named as column positions.
 */
using NetCoreUtils.Bindable;

namespace FlowHubGUI.Model;

public class TrayColumns
{
    public int IsCheckStandardColumn { get; set; }
    public int KnownKvColumn { get; set; }
    public int PositionColumn { get; set; }
    public int SampleNameColumn { get; set; }
}
