/*
 * Hosts the five settings pages in one window and starts collecting results in the background. One
 * SettingsFile is built from a fixed path and shared by every view model. One VMInstruments
 * instance is passed to the dashboard, trays and matching view models, so they all work from the
 * same instruments object as the instruments page. The three caption buttons handle minimize,
 * maximize or restore, and close.
 */
using FlowHubCommon;
using FlowHubGUI.Pages;
using FlowHubGUI.Utilities;
using FlowHubGUI.ViewModel;
using ResultsRetrieval;
using System;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FlowHubGUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // Settings.json file path
        private const string fullSettingsFilePath = @"c:\ProgramData\DaldaTec\FlowHub\Settings.json";

        /// <summary>
        /// Constructor
        /// </summary>
        public MainWindow()
        {
            // SourceInitialized is raised later, once the window has a native handle, which these
            // handlers need.
            SourceInitialized += SingleInstanceOfApplication.AddHandlerForWindowAttemptedToOpenNewInstance;
            SourceInitialized += WindowResizeHelper.AddHandlerForWindowPreviewResize;

            InitializeComponent();

            SettingsFile settingsFile = new SettingsFile(fullSettingsFilePath);

            VMInstruments vmInstruments = new VMInstruments(settingsFile);
            Instruments instruments = new Instruments(vmInstruments);
            InstrumentsFrame.Content = instruments;

            OutputFormat outputFormat = new OutputFormat(new VMOutputFormat(settingsFile));
            OutputFormatFrame.Content = outputFormat;

            Dashboard dashboard = new Dashboard(new VMDashboard(vmInstruments, settingsFile));
            DashboardFrame.Content = dashboard;

            Trays trays = new Trays(new VMTrays(vmInstruments, settingsFile));
            TraysFrame.Content = trays;

            VIMatch vIMatch = new VIMatch(new VMVIMatch(vmInstruments,settingsFile));
            VIMatchFrame.Content = vIMatch;

            AboutFrame.Content = new About();

            // Retrieves data from the instruments
            var source = new CancellationTokenSource();
            // Retrieval runs on a thread-pool thread so the UI thread stays responsive, and the
            // returned task is discarded.
            var _ = Task.Run(() => ServiceLoop.StartThread(source.Token));
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MaximizeButtonClick(object sender, RoutedEventArgs e)
        {
            // A maximized window goes back to normal; any other state, minimized included, becomes
            // maximized.
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }
        }

        private void MinimizeButtonClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Close();
        }
    }
}
