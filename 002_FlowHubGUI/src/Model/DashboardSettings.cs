/*
 * Holds dashboard search and display settings as Bindable values, so views can bind to and observe
 * each one.
 */
using NetCoreUtils.Bindable;
using System;

namespace FlowHubGUI.Model
{
    public class DashboardSettings : ObservableObject
    {
        /// <summary>
        /// The defaults select the All time span: TimeSpanSelection is All, its flag is true and
        /// the Hours and Range flags are false, so the three flags agree. Both dates start at
        /// construction time, HoursToRetrieve at 0 and SamplesPerPage at 100, and custom output
        /// includes headers.
        /// </summary>
        public DashboardSettings()
        {
            CheckStandardsOnly = new Bindable<bool>(false);
            ExactNameMatch = new Bindable<bool>(false);
            FirstDateTime = new Bindable<DateTime>(DateTime.Now);
            HoursToRetrieve = new Bindable<int>(0);
            LastDateTime = new Bindable<DateTime>(DateTime.Now);
            NameToSearch = new Bindable<string>("");
            SamplesPerPage = new Bindable<int>(100);
            IncludeHeadersInCustom = new Bindable<bool>(true);
            TimeSpanSelection = new Bindable<string>("All");
            TimeSpanAllSelected = new Bindable<bool>(true);
            TimeSpanHoursSelected = new Bindable<bool>(false);
            TimeSpanRangeSelected = new Bindable<bool>(false);
        }

        public Bindable<bool> CheckStandardsOnly { get; set; }
        public Bindable<bool> ExactNameMatch { get; set; }
        public Bindable<DateTime> FirstDateTime { get; set; }
        public Bindable<int> HoursToRetrieve { get; set; }
        public Bindable<bool> IncludeHeadersInCustom { get; set; }
        public Bindable<DateTime> LastDateTime { get; set; }
        public Bindable<string> NameToSearch { get; set; }
        public Bindable<int> SamplesPerPage { get; set; }
        public Bindable<bool> TimeSpanAllSelected { get; set; }
        public Bindable<bool> TimeSpanHoursSelected { get; set; }
        public Bindable<bool> TimeSpanRangeSelected { get; set; }
        public Bindable<string> TimeSpanSelection { get; set; }
    }
}
