/*
 * Passes the match page's control events to its view model. Refreshing and changing the requested
 * temperature both start a rebuild of the match lists in the background. The CSV path is chosen in
 * a save dialog and stored through the view model.
 */
using FlowHubGUI.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using Cannonlog;

namespace FlowHubGUI.Pages;

/// <summary>
/// Interaction logic for VIMatch.xaml
/// </summary>
public partial class VIMatch : Page
{
    private readonly VMVIMatch viewModel;

    public VIMatch(VMVIMatch viewModel)
    {
        this.viewModel = viewModel;
        DataContext = this.viewModel;
        InitializeComponent();
    }


    /// <summary>
    /// Only asks the view model to rebuild the match lists, then logs the click.
    /// </summary>
    public void Refresh_Button_Click(object sender, RoutedEventArgs e)
    {
        viewModel.BuildMatchListsInBackground();
        Cannonlog.Log.Info("ButtonClicked");
    }

    /// <summary>
    /// Follows the same path-picking flow as the export page. The chosen path goes through
    /// ModifyNetworkPathIfNecessary, is stored in VIFileName and is saved with UpdateVIFileName.
    /// Overwrite prompting is off because no file is written here.
    /// </summary>
    private void NetworkFileLocationButtonClick(object sender, RoutedEventArgs e)
    {
        var fileName = viewModel.VIFileName.Unboxed;

        using System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog()
        {
            FileName = fileName,
            InitialDirectory = System.IO.Path.GetDirectoryName(fileName),
            DefaultExt = "csv",
            Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
            OverwritePrompt = false,
        };

        var result = dialog.ShowDialog();

        // Process save file dialog box results
        if (result == System.Windows.Forms.DialogResult.OK)
        {
            try
            {
                var modifiedPath = Utilities.NetworkUtilities.ModifyNetworkPathIfNecessary(dialog.FileName);
                viewModel.VIFileName.Unboxed = modifiedPath;
                viewModel.UpdateVIFileName();
            }
            catch (Exception ex)
            {
                Cannonlog.Log.Error($"Could not set the file location.\n{ex}");
                System.Windows.MessageBox.Show("Error saving the csv.");
                return;
            }
        }
    }

    private void NetworkFileNameLostFocus(object sender, RoutedEventArgs e)
    {
        viewModel.UpdateVIFileName();
    }

    private void UpdateIsEnabled(object sender, RoutedEventArgs e)
    {
        viewModel.UpdateIsEnabled();
    }

    private void UpdateRequestedTemp(object sender, RoutedEventArgs e)
    {
        // The temperature is stored first so that the rebuild which follows uses it.
        viewModel.UpdateRequestedTemp();
        viewModel.BuildMatchListsInBackground();

    }

    private void UpdateUseInvalid(object sender, RoutedEventArgs e)
    {
        viewModel.UpdateUseInvalid();
    }
}
