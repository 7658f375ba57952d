/*
 * A list of data field cards that knows which of the output-format lists it is.
 */
using FlowHubGUI.ViewModel;
using System.Windows.Controls;

namespace FlowHubGUI.Controls;

public class DataFieldListView : ListView
{
    public VMOutputFormat.ListViewType ListViewType { get; set; }
}
