/*
 * Code-behind for the instrument list, bound to a VMInstruments. One popup is shared for adding
 * and editing a connection, and a date-time selector resets an instrument's last retrieved date.
 * Add and Edit fill ActiveInstrument, show the popup and record the Action; Confirm reads Action
 * to call AddInstrument or EditInstrument. Commands on an existing instrument first check
 * SelectedInstrumentIndex, where -1 means nothing is selected, and failures are shown in message
 * boxes.
 */
using FlowHubCommon.Models;
using FlowHubGUI.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FlowHubGUI.Pages {
    /// <summary>
    /// Interaction logic for Instruments.xaml
    /// </summary>
    public partial class Instruments : Page {
        private readonly VMInstruments viewModel;
        public Instruments(VMInstruments viewModel) {
            this.viewModel = viewModel;
            this.DataContext = this.viewModel;
            InitializeComponent();
        }

        private void Add_Button_Click(object sender, RoutedEventArgs e) {
            viewModel.ActiveInstrument.Unboxed = new();
            viewModel.PopupVisibility.Unboxed = Visibility.Visible;
            // Confirm reads Action to decide what to do, so it must match the purpose the popup
            // was opened for.
            viewModel.Action.Unboxed = VMInstruments.ActionType.Add;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            Cannonlog.Log.Info($"{viewModel.ActiveInstrument.Unboxed.Name}");
            Cannonlog.Log.Info($"{viewModel.ActiveInstrument.Unboxed.InstrumentType}");
        }

        private void Confirm_Button_Click(object sender, RoutedEventArgs e) {
            // Stays false when Action is neither Add nor Edit, which then shows the failure
            // message.
            bool result = false;

            if(viewModel.Action.Unboxed == VMInstruments.ActionType.Add) {
                result = viewModel.AddInstrument(viewModel.ActiveInstrument.Unboxed);
            }
            else if(viewModel.Action.Unboxed == VMInstruments.ActionType.Edit) {
                result = viewModel.EditInstrument(viewModel.SelectedInstrumentIndex.Unboxed, viewModel.ActiveInstrument.Unboxed);
            }

            // The popup closes and its error text clears whether or not the call succeeded.
            viewModel.PopupVisibility.Unboxed = Visibility.Hidden;
            viewModel.ModifyInstrumentsError.Unboxed = "";

            if (!result) {
                // Produces, for example, "Could Not Edit Instrument." from the enum member's name.
                string actionName = System.Enum.GetName(typeof(VMInstruments.ActionType), viewModel.Action.Unboxed);
                MessageBox.Show("Could Not " + actionName + " Instrument.");
            }
        }

        private void DateTimeSelectorClose_Button_Click(object sender, RoutedEventArgs e) {
            viewModel.DateTimeSelectorVisibility.Unboxed = Visibility.Hidden;
        }

        private void DateTimeSelectorConfirm_Button_Click(object sender, RoutedEventArgs e) {
            DateTime dateTimeSelected = dateTimeSelector.GetDateTimeUTC();
            // The time goes to the view model in UTC, unlike the dashboard, which converts it to
            // local time first.
            bool changedLastRetrievedDate = viewModel.ChangeLastRetrievedDate(viewModel.SelectedInstrumentIndex.Unboxed, dateTimeSelected);

            viewModel.DateTimeSelectorVisibility.Unboxed = Visibility.Hidden;

            if (!changedLastRetrievedDate) {
                MessageBox.Show("Updated instrument last recieved date failed");
            }
        }

        private void Edit_Button_Click(object sender, RoutedEventArgs e) {
            // -1 means nothing is selected. Without this check, ElementAt would throw on a
            // negative index.
            if(viewModel.SelectedInstrumentIndex.Unboxed == -1) {
                MessageBox.Show("No instrument selected");
                return;
            }

            InstrumentConnection selectedInstrument = viewModel.Instruments.ElementAt(viewModel.SelectedInstrumentIndex.Unboxed);

            // The popup edits this copy, so the listed instrument stays unchanged until Confirm.
            // Only the fields listed here are carried into the copy.
            viewModel.ActiveInstrument.Unboxed = new InstrumentConnection {
                Name = selectedInstrument.Name,
                DatabaseName = selectedInstrument.DatabaseName,
                InstrumentType = selectedInstrument.InstrumentType,
                IpAddress = selectedInstrument.IpAddress,
                Subnetmask = selectedInstrument.Subnetmask,
                Gateway = selectedInstrument.Gateway,
                SerialNumber = selectedInstrument.SerialNumber,
            };
            viewModel.PopupVisibility.Unboxed = Visibility.Visible;
            viewModel.Action.Unboxed = VMInstruments.ActionType.Edit;
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Showing or hiding the page closes any open popup and clears its error text.
            viewModel.PopupVisibility.Unboxed = Visibility.Hidden;
            viewModel.ModifyInstrumentsError.Unboxed = "";
        }

        private void PopupClose_Button_Click(object sender, RoutedEventArgs e) {
            viewModel.PopupVisibility.Unboxed = Visibility.Hidden;
            viewModel.ModifyInstrumentsError.Unboxed = "";
        }

        private void Remove_Button_Click(object sender, RoutedEventArgs e) {
            if (viewModel.SelectedInstrumentIndex.Unboxed == -1) {
                MessageBox.Show("No instrument selected");
                return;
            }

            bool removedInstrument = viewModel.RemoveInstrument(viewModel.SelectedInstrumentIndex.Unboxed);
            if (!removedInstrument) {
                MessageBox.Show("Could not remove instrument");
            }
        }

        private void RetrievedDate_Button_Click(object sender, RoutedEventArgs e) {
            if (viewModel.SelectedInstrumentIndex.Unboxed == -1) {
                MessageBox.Show("No instrument selected");
                return;
            }
            // The selector opens at the current local time, not at the instrument's stored date.
            dateTimeSelector.SetDateTime(DateTime.Now);
            viewModel.DateTimeSelectorVisibility.Unboxed = Visibility.Visible;
        }

        private void Test_Button_Click(object sender, RoutedEventArgs e) {
            if (viewModel.SelectedInstrumentIndex.Unboxed == -1) {
                MessageBox.Show("No instrument selected");
                return;
            }

            // TestInstrument is called on the UI thread, so the window waits until the test
            // returns.
            string result = viewModel.TestInstrument(viewModel.SelectedInstrumentIndex.Unboxed) ? "success" : "failed";
            MessageBox.Show("Instrument connection " + result);
        }
    }
}
