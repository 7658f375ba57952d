/*
 * Plain data holder for a column's header, data field and Determinations value.
 */
namespace FlowHubGUI.ViewModel
{
    public class Column
    {      
        public string DataField { get; set; }
        public int Determinations { get; set; }
        public string Header { get; set; }
    }
}
