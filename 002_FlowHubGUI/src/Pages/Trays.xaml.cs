/*
 * Imports a tray list from a CSV file the user picks and writes an empty CSV template containing
 * only the expected header row. It also passes instrument changes to the view model and sends the
 * current tray to the instrument, reporting each outcome in a message box.
 */
using FlowHubGUI.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.IO;
using Cannonlog;

namespace FlowHubGUI.Pages;

/// <summary>
/// Interaction logic for Trays.xaml
/// </summary>
public partial class Trays : Page
{
    private readonly VMTrays viewModel;

    public Trays(VMTrays viewModel)
    {
        this.viewModel = viewModel;
        DataContext = this.viewModel;
        InitializeComponent();
    }

    /// <summary>
    /// The tray name is the file name up to its first dot, so plate.v2.csv becomes plate, and a
    /// name with no dot is used whole. On failure, the view model's ErrorReason is shown.
    /// </summary>
    private void Import_Button_Click(object sender, RoutedEventArgs e)
    {

        using System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog()
        {
            Title = "Please select a CSV file",
            DefaultExt = "csv",
            Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
        };


        var result = openFileDialog.ShowDialog();

        if (result == System.Windows.Forms.DialogResult.OK)
        {
            var filename = openFileDialog.FileName;
            var trayName = openFileDialog.SafeFileName.Split('.')[0];
            Cannonlog.Log.Info($"Selected File: {filename}");
            bool success = viewModel.ImportCSVFile(filename, trayName);

            if (!success)
            {
                System.Windows.MessageBox.Show("Tray import failed.\nReason: " + viewModel.ErrorReason.Unboxed);
                return;
            }
        }
    }

    /// <summary>
    /// Writes a single header line with no trailing newline; its four columns match the fields of
    /// TrayEntry. File errors are logged and shown instead of being thrown.
    /// </summary>
    private void Template_Button_Click(object sender, RoutedEventArgs e)
    {
        using System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog()
        {
            DefaultExt = "csv",
            Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*"
        };

        var result = dialog.ShowDialog();

        // Process save file dialog box results
        if (result == System.Windows.Forms.DialogResult.OK)
        {
            // Save document

            try
            {
                StringBuilder s = new StringBuilder();
                s.Append($"Sample Name, Position, IsCheckStandard, KnownKV");
                File.WriteAllText(dialog.FileName, s.ToString());
                Log.Info("save");
            }
            catch(Exception ex)
            {
                Log.Error($"Could not save the csv file.\n{ex}");
                System.Windows.MessageBox.Show("Error saving the csv.");
                return;
            }

        }
    }
    private void InstrumentSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        viewModel.UpdateInstrumentType();
    }

    /// <summary>
    /// The view model carries out the transfer; this handler only reports its true or false result.
    /// </summary>
    private void Tranfer_Tray_Button_Click(object sender, RoutedEventArgs e)
    {
        bool success = viewModel.TransferTrayToInstrument();

        if (success)
        {
            System.Windows.MessageBox.Show("Transfer successful");
        }
        else
        {
            System.Windows.MessageBox.Show("Transfer failed");
        }

    }
}
