/*
 * Keeps one copy of the application running. The first process creates and holds a named system
 * mutex. A later process that finds the mutex already exists broadcasts a registered window
 * message and exits. The running copy's window, once hooked, receives that message and restores
 * itself by setting its state to Minimized and then Normal. The mutex check runs once per process,
 * and its result is cached in static fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace FlowHubGUI.Utilities {
    public static class SingleInstanceOfApplication {
        #region Private Fields
        /// <summary>
        /// Set after the first check so later calls reuse isOnlyInstanceOfApplication without
        /// creating a new mutex.
        /// </summary>
        private static bool alreadyRan = false;
        private static bool isOnlyInstanceOfApplication = false;

        /// <summary>
        /// The static field keeps the owned mutex referenced for the whole process, so other
        /// processes keep finding the name in use.
        /// </summary>
        private static Mutex mutex = null;
        #endregion

        #region Public Methods
        /// <summary>
        /// Cast from sender, so this must be attached to a Window's event. It reads the native
        /// handle, so it has to run once the window has one.
        /// </summary>
        public static void AddHandlerForWindowAttemptedToOpenNewInstance(object sender, EventArgs e) {
            Window window = (Window)sender;
            if (window == null) {
                return;
            }

            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
            if (source == null) {
                return;
            }

            source.AddHook(WindowAttemptedToOpenNewInstance);
        }

        /// <summary>
        /// Posts the message first so the running copy can restore itself, then ends this process
        /// with code 0.
        /// </summary>
        public static void HandleThisApplicationAlreadyExists() {
            if (!SingleInstanceOfApplication.IsOnlyInstanceOfApplication()) {
                SingleInstanceOfApplication.WindowsMessagingService.BroadcastMessage(SingleInstanceOfApplication.WindowsMessagingService.WM_ANOTHER_INSTANCE_ATTEMPTED_TO_START);

                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Call in application code to verify single instance of application.
        /// This method will only ever return true once per instance of this application.
        /// </summary>
        /// <returns>True if this application is the only instance running.</returns>
        public static bool IsOnlyInstanceOfApplication() {
            if (!SingleInstanceOfApplication.alreadyRan) {
                bool createdNewMutex;
                // With initiallyOwned true, this thread owns the mutex when it creates it.
                // createdNewMutex is false when another process already holds this name.
                SingleInstanceOfApplication.mutex = new Mutex(true, "FlowHub by Contoso Labs Is Running", out createdNewMutex);

                SingleInstanceOfApplication.isOnlyInstanceOfApplication = createdNewMutex;
                SingleInstanceOfApplication.alreadyRan = true;
            }

            return SingleInstanceOfApplication.isOnlyInstanceOfApplication;
        }

        /// <summary>
        /// Hook on the window procedure that sees every message but acts only on the registered
        /// one. The id matches the one the second copy broadcasts because both processes registered
        /// the same string.
        /// </summary>
        public static IntPtr WindowAttemptedToOpenNewInstance(IntPtr handleToWindow, int windowsMessage, IntPtr wParam, IntPtr lParam, ref bool handled) {
            // Check if the message received is this current applicaton trying to start again
            if (windowsMessage == WindowsMessagingService.WM_ANOTHER_INSTANCE_ATTEMPTED_TO_START) {

                // Forcing Minimized first means the following set to Normal is always a real state
                // change, even for a window that is already Normal.
                if(Application.Current.MainWindow.WindowState != WindowState.Minimized) {
                    Application.Current.MainWindow.WindowState = WindowState.Minimized;
                }

                // Hack: Restore the window (by toggling it between minimize / normal).
                Application.Current.MainWindow.WindowState = WindowState.Normal;

                // Mark the event as handled, 
                // so other windows won't try to handle this message.
                handled = true;
            }

            // Returning IntPtr.Zero to not intefer with the application process flow.
            return IntPtr.Zero;
        }
        #endregion

        #region Public Classes
        /// <summary>
        /// Handles message passing to different windows in application.
        /// </summary>
        public static class WindowsMessagingService {
            #region Public Fields // Constants
            public const int HWND_BROADCAST = 0xffff;
            public const int SW_SHOWNORMAL = 1;
            private const int SW_RESTORE = 9;
            #endregion

            #region Public Fields // WindowsMessagingService
            /// <summary>
            /// Registered once, when the class is first used. RegisterWindowMessage gives the same
            /// id for the same string in every process.
            /// </summary>
            public static int WM_ANOTHER_INSTANCE_ATTEMPTED_TO_START = WindowsMessagingService.RegisterWindowMessage("Another instance of application attempted to start | Message from FlowHub application by Contoso Labs");
            #endregion

            #region Public Methods
            [DllImport("user32")]
            public static extern bool PostMessage(IntPtr handleToWindow, int message, IntPtr wparam, IntPtr lparam);
            [DllImport("user32")]
            public static extern int RegisterWindowMessage(string message);
            [DllImport("user32.dll")]
            public static extern int SetForegroundWindow(IntPtr hWnd);
            [DllImport("user32.dll")]
            public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

            /// <summary>
            /// Broadcasts a windows message to all active windows from within this application only.
            /// </summary>
            /// <param name="uniqueRegisteredWindowsMessage">The unique registered message to broadcast.</param>
            public static bool BroadcastMessage(int uniqueRegisteredWindowsMessage) {
                // HWND_BROADCAST posts to every top-level window on the system. Windows that never
                // registered this string do not act on the id.
                return WindowsMessagingService.PostMessage(
                    (IntPtr)WindowsMessagingService.HWND_BROADCAST,
                    uniqueRegisteredWindowsMessage,
                    IntPtr.Zero,
                    IntPtr.Zero);
            }
            /// <summary>
            /// Broadcasts the <see cref="WM_ANOTHER_INSTANCE_ATTEMPTED_TO_START"/> message.
            /// </summary>
            public static bool BroadcastThatAnotherInstanceOfApplicationAttemptedToStart() {
                return WindowsMessagingService.BroadcastMessage(WM_ANOTHER_INSTANCE_ATTEMPTED_TO_START);
            }
            #endregion
        }
        #endregion
    }
}
