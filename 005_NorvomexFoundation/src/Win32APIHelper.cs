/*
 * Declares User32 entry points for finding, showing, activating and messaging windows and for
 * synthesizing key input, plus a few managed helpers over them. GetWindowsHWNDbyTitle walks all
 * top-level windows with EnumWindows, handing each to EnumProc together with a SearchData passed
 * by reference. EnumProc records the first window whose title starts with the requested text and
 * stops the walk.
 */
namespace Norvomex.Foundation
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    internal static class Win32APIHelper
    {
        /// <summary>
        /// Sequential layout mirrors the native COPYDATASTRUCT; lpData is marshaled as a pointer to
        /// a UTF-16 string, and cbData is left for the caller to set to the byte size the receiver
        /// should read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpData;
        }

        [DllImport("User32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// 把某个窗口从隐藏变为显示
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int ShowWindow(
                    IntPtr hwnd,
                    int nCmdShow
                    );

        /// <summary>
        /// 通过窗口名找到窗口句柄
        /// </summary>
        [DllImport("User32.dll")]
        public static extern IntPtr FindWindow(string className, string windowsName);

        /// <summary>
        /// The struct goes by ref so the marshaler passes a pointer to it as lParam.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [DllImport("User32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("User32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("User32.dll")]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        /// <summary>
        /// ShowWindow with show command 9 runs before SetForegroundWindow so the window is shown
        /// before activation; both return values are ignored.
        /// </summary>
        public static void SetWindowFroeground(IntPtr ipWnd)
        {
            ShowWindow(ipWnd, 9);
            SetForegroundWindow(ipWnd);
        }

        /// <summary>
        /// Only changes the show state with command 6; unlike SetWindowFroeground it makes no
        /// foreground call.
        /// </summary>
        public static void SetWindowBackground(IntPtr ipWnd)
        {
            ShowWindow(ipWnd, 6);
        }

        private delegate bool EnumWindowsProc(IntPtr hWnd, ref SearchData data);

        [DllImport("User32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, ref SearchData data);

        [DllImport("User32.dll")]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("User32.dll")]
        public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);

        [DllImport("User32.dll")]
        public static extern byte MapVirtualKey(byte wCode, int wMap);

        /// <summary>
        /// Returns IntPtr.Zero when no title matches, since data.hWnd keeps its default; an empty
        /// title matches the first window enumerated, because every string starts with the empty
        /// string. For a title "Report", a window titled "Report - draft" would match.
        /// </summary>
        public static IntPtr GetWindowsHWNDbyTitle(string title)
        {
            SearchData data = new SearchData { Title = title };
            // SearchData is passed by ref, so the handle set by EnumProc is visible in data after
            // enumeration.
            EnumWindows(new EnumWindowsProc(EnumProc), ref data);
            return data.hWnd;
        }

        private struct SearchData
        {
            // Searchparameters
            public string Title;

            // Result
            public IntPtr hWnd;
        }

        /// <summary>
        /// Each window's text is read into a 1024-character buffer, so at most 1023 characters are
        /// compared; StartsWith here uses the current culture's comparison rules.
        /// </summary>
        private static bool EnumProc(IntPtr hWnd, ref SearchData data)
        {
            // Check the title by prefix.
            // This is different from FindWindow, 
            // where the title has to be complete.
            StringBuilder classNameBuilder = new StringBuilder(1024);
            GetClassName(hWnd, classNameBuilder, classNameBuilder.Capacity);
            {
                StringBuilder titleBuilder = new StringBuilder(1024);
                GetWindowText(hWnd, titleBuilder, titleBuilder.Capacity);
                if (titleBuilder.ToString().StartsWith(data.Title))
                {
                    data.hWnd = hWnd;

                    // Found the wnd, halt enumeration
                    return false;
                }
            }
            // True keeps EnumWindows moving to the next top-level window.
            return true;
        }
    }
}
