/*
 * Makes a WPF window maximize to its monitor's working area instead of the full screen bounds. A
 * window-procedure hook catches WM_GETMINMAXINFO and rewrites the MINMAXINFO structure that lParam
 * points to. It fills in the working area's offset and size for the monitor holding the window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace FlowHubGUI.Utilities {
    public class WindowResizeHelper {
        public static void AddHandlerForWindowPreviewResize(object sender, EventArgs e) {
            Window window = (Window)sender;
            if (window == null) {
                return;
            }

            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
            if (source == null) {
                return;
            }

            source.AddHook(WindowPreviewResize);
        }

        public static System.Drawing.Point GetWorkableAreaPosition(Screen monitor) {
            System.Drawing.Rectangle workingArea = monitor.WorkingArea;
            System.Drawing.Rectangle bounds = monitor.Bounds;

            // This is the working area's offset inside the monitor. For example, a 40 px taskbar
            // along the top gives Y 40.
            int x = Math.Abs(workingArea.Left - bounds.Left);
            int y = Math.Abs(workingArea.Top - bounds.Top);
            

            return new System.Drawing.Point {
                X = x, 
                Y = y
            };
        }

        public static System.Drawing.Size GetWorkableAreaSize(Screen monitor) {
            System.Drawing.Rectangle workingArea = monitor.WorkingArea;

            // For example, a 1920 x 1080 monitor with a 40 px taskbar at the bottom gives 1920 x
            // 1040.
            int width = Math.Abs(workingArea.Right - workingArea.Left);
            int height = Math.Abs(workingArea.Bottom - workingArea.Top);

            return new System.Drawing.Size {
                Width = width,
                Height = height
            };
        }

        public static void ModifySizeForMaximize(IntPtr handleToWindow, IntPtr lParam) {
            // PtrToStructure copies the native structure out. Changes are made on the copy and
            // written back below.
            MINMAXINFO minmaxInfo = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            Screen monitor = Screen.FromHandle(handleToWindow);
            
            // We want to set the maximum location to include borders
            System.Drawing.Point pos = GetWorkableAreaPosition(monitor);
            minmaxInfo.ptMaxPosition.x = pos.X;
            minmaxInfo.ptMaxPosition.y = pos.Y;


            // We want to set the maximum size to not include borders
            System.Drawing.Size size = GetWorkableAreaSize(monitor);
            minmaxInfo.ptMaxSize.x = size.Width;
            minmaxInfo.ptMaxSize.y = size.Height;

            // Copies the edited structure back into the system's buffer. Without this, the new
            // values would be lost.
            Marshal.StructureToPtr(minmaxInfo, lParam, true);
        }

        /// <summary>
        /// Checks if the windowsMessage is to prevent resizing. If so modifies the size and position to be maximized, but still uses native resizing outside of boarders.
        /// </summary>
        public static IntPtr WindowPreviewResize(IntPtr handleToWindow, int windowsMessage, IntPtr wParam, IntPtr lParam, ref bool handled) {
            // WM_GETMINMAXINFO
            if (windowsMessage == 0x0024) {
                ModifySizeForMaximize(handleToWindow, lParam);
                // Marking the message handled keeps WPF from processing it further, so the values
                // set here stand.
                handled = true;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// The field order matches the native layout of five POINTs, each two 32-bit ints.
        /// Reordering the fields would break the marshalling.
        /// </summary>
        public struct MINMAXINFO {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        };

        public struct POINT {
            public int x;
            public int y;
        };
    }
}
