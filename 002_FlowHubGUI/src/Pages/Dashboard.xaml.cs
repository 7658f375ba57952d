/*
 * Code-behind for the results page, bound to a VMDashboard. It turns clicks, selections and text
 * edits into view-model calls that reload samples from the database. Filter changes go through
 * UpdateSamples, which resets to page 1 and refreshes the instrument type before querying. The
 * paging buttons instead move PageNumber within 1 to MaxPage and call PageChangeClicked. One
 * date-time selector serves both the first and last date, and firstDateSelected records which
 * button opened it.
 */
using FlowHubGUI.ViewModel;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cannonlog;

namespace FlowHubGUI.Pages {
    /// <summary>
    /// Interaction logic for Dashboard.xaml
    /// </summary>
    public partial class Dashboard : Page {
        private readonly VMDashboard viewModel;

        /// <summary>
        /// Set by the FirstDate and LastDate clicks and read on confirm to choose which bound gets
        /// the picked time.
        /// </summary>
        private bool firstDateSelected = false;

        public Dashboard(VMDashboard viewModel) {

            this.viewModel = viewModel;
            this.DataContext = this.viewModel;
            InitializeComponent();
        }

        public void Refresh_Button_Click(object sender, RoutedEventArgs e) {
            viewModel.PageNumber.Unboxed = 1;
            Log.Info("ButtonClicked");
            viewModel.GetSamplesFromDB();
        }

        private void CheckBox_Changed(object sender, RoutedEventArgs e) {
            UpdateSamples();
        }

        private void DateTimeSelectorClose_Button_Click(object sender, RoutedEventArgs e) {
            viewModel.DateTimeSelectorVisibility.Unboxed = Visibility.Hidden;
        }

        private void DateTimeSelectorConfirm_Button_Click(object sender, RoutedEventArgs e) {
            // The selector returns UTC. It is converted to local time before being stored, so both
            // date settings hold local times.
            DateTime dateTimeUTC = dateTimeSelector.GetDateTimeUTC();
            TimeZoneInfo clientTimeZone = TimeZoneInfo.Local;

            if (firstDateSelected) {
                viewModel.DashboardSettings.FirstDateTime.Unboxed = TimeZoneInfo.ConvertTimeFromUtc(dateTimeUTC, clientTimeZone);
            }
            else {
                viewModel.DashboardSettings.LastDateTime.Unboxed = TimeZoneInfo.ConvertTimeFromUtc(dateTimeUTC, clientTimeZone);
            }
            viewModel.DateTimeSelectorVisibility.Unboxed = Visibility.Hidden;

            viewModel.GetSamplesFromDB();
        }

        private void FirstDate_Button_Click(object sender, RoutedEventArgs e) {
            firstDateSelected = true;
            dateTimeSelector.SetDateTime(viewModel.DashboardSettings.FirstDateTime.Unboxed);
            viewModel.DateTimeSelectorVisibility.Unboxed = Visibility.Visible;
        }

        private void InstrumentSelection_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            UpdateSamples();
        }

        private void LastDate_Button_Click(object sender, RoutedEventArgs e) {
            firstDateSelected = false;
            dateTimeSelector.SetDateTime(viewModel.DashboardSettings.LastDateTime.Unboxed);
            viewModel.DateTimeSelectorVisibility.Unboxed = Visibility.Visible;
        }

        private void NextButton_Click(object sender, RoutedEventArgs e) {
            Log.Info("Page Changed");

            // For example, on page 3 of 3 the next page would be 4, so nothing changes and only a
            // log line is written.
            int nextPageNumber = viewModel.PageNumber.Unboxed + 1;
            if (nextPageNumber <= viewModel.MaxPage.Unboxed) {
                viewModel.PageNumber.Unboxed = nextPageNumber;
                viewModel.PageChangeClicked(nextPageNumber);
            }
            else {
                Log.Info("Max page reached");
            }
        }

        private void PageCountOption_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Output settings are updated before UpdateSamples so the reload uses the newly chosen
            // option.
            viewModel.ModifyDashboardOutput();

            UpdateSamples();
        }

        private void PrevButton_Click(object sender, RoutedEventArgs e) {
            Log.Info("Page Changed");

            int prevPageNumber = viewModel.PageNumber.Unboxed - 1;
            if (prevPageNumber >= 1) {
                viewModel.PageNumber.Unboxed = prevPageNumber;
                viewModel.PageChangeClicked(prevPageNumber);
            }
            else {
                Log.Info("Min page reached");
            }
        }

        private void SaveFile_Click(object sender, RoutedEventArgs e) {
            using System.Windows.Forms.SaveFileDialog saveFileDialog = new() {
                DefaultExt = "csv",
                Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*"
            };

            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                try {
                    // The CSV text is rebuilt just before writing so the file matches the current
                    // data. Any failure while building or writing is logged and shown in a message
                    // box.
                    viewModel.CreateCSVString();
                    File.WriteAllText(saveFileDialog.FileName, viewModel.CSVExportStringBuilder.ToString());
                    Log.Info("save");
                }
                catch (Exception exception) {
                    Log.Error($"Could not save the csv file.\n{exception}");
                    System.Windows.MessageBox.Show("Error saving the csv.");
                }
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                UpdateSamples();
            }
        }
        /// <summary>
        /// Enter and losing focus both reload, so pressing Enter and then leaving the box queries
        /// twice.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e) {
            UpdateSamples();
        }

        private void TimeSpan_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            viewModel.UpdateTimeSpanSelection();

            UpdateSamples();
        }

        private void UpdateSamples() {
            // Back to page 1 first, so a changed filter is always shown from the start of its new
            // results.
            viewModel.PageNumber.Unboxed = 1;

            viewModel.UpdateInstrumentType();

            viewModel.GetSamplesFromDB();
        }
    }
}
