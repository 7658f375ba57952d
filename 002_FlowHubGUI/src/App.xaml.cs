/*
 * Sets up logging and the UI language as the application object is built, then writes a banner
 * with the version and folder. On startup it checks for another running copy before the main
 * window opens.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using Cannonlog;
using FlowHubGUI.Utilities;
using Log = Cannonlog.Log;

namespace FlowHubGUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        public App()
        {
            // The logger must exist before the try block, because both the catch and the finally
            // write to it.
            CreateLogger();
            try
            {
                // start logging
                FrameworkElement.LanguageProperty.OverrideMetadata(
                    typeof(FrameworkElement), new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage
                        .GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
                Log.Info($"====================================================================");
                Log.Info($"Application Starts. Version: {Assembly.GetEntryAssembly()?.GetName().Version}");
                Log.Info($"Application Directory: {AppDomain.CurrentDomain.BaseDirectory}");
            }
            catch (Exception ex)
            {
                // The exception is logged but not rethrown, so startup goes on.
                Log.Fatal($"Application terminated unexpectedly\n{ex}");
            }
            finally
            {
                Log.Info($"====================================================================\r\n");
            }
        }
        

        protected override void OnStartup(StartupEventArgs e)
        {
            // This runs before base.OnStartup, so the check happens before StartupUri creates the
            // main window.
            SingleInstanceOfApplication.HandleThisApplicationAlreadyExists();
            
            base.OnStartup(e);
        }


        /// <summary>
        /// Logfile always should be in this directory
        /// </summary>
        private static void CreateLogger()
        {
            var logFilePath = Path.Combine(AppContext.BaseDirectory, "logger.json");
            Log.Initialize(logFilePath);
        }
    }
}
