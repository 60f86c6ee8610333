/*
 * Declares the exports of reaper_u.dll, each bound with the Cdecl calling convention and UTF-16
 * strings, plus the user32 and kernel32 functions used to find the current process's main window.
 * GetCurrentWindowHandle first checks a static table of handles keyed by process id. If the cached
 * handle is missing or no longer a window, it enumerates top-level windows through
 * EnumWindowsProc, which stores the first match in that table and stops the enumeration.
 * AvatarCollection passes the resulting handle to Initialize.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Norvomex.Foundation.Core;

namespace Norvomex.Foundation.Native
{
    public class Avatar
    {
        #region Interface {Native -> Client}

        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "initialize")]
        public static extern int Initialize(IntPtr hWnd, string sLogDir);

        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "initialize2")]
        public static extern int Initialize2(IntPtr hWnd, string sLogDir);

        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "terminate")]
        public static extern uint Terminate();

        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "isTrackerInitialized")]
        public static extern bool IsTrackerInitialized();

        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "enableTrack")]
        public static extern uint EnableTrack();

        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "disableTrack")]
        public static extern uint DisableTrack();

        /// <summary>
        /// listParams is marshalled as consecutive ParamPair structs, each holding two wide-string
        /// pointers; AvatarCollection passes the array's length as iPairCount.
        /// </summary>
        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "trackEvent2")]
        public static extern uint TrackEvent2(string sCategory, string sAction, string sLabel, int iValue, int iPairCount, ParamPair[] listParams);

        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "trackWindowOntop")]
        public static extern uint TrackWindowOntop(string sWinName);

        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "trackWindowBackstage")]
        public static extern uint TrackWindowBackstage(string sWinName);

        /// <summary>%UL埋点－单个按钮</summary>
        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "trackUserAction")]
        public static extern uint TrackUserAction(string sUserAction, string sPageName);

        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "setUserId")]
        public static extern uint SetUserId(string sUserId, string sUserIdClass);

        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "setChannel")]
        public static extern uint SetChannel(string sChannel);

        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "setAppVersion")]
        public static extern uint SetAppVersion(string sAppVersion);

        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "setVersionCode")]
        public static extern uint SetVersionCode(uint iVersionCode);

        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "setTerminateTimeouts")]
        public static extern uint SetTerminateTimeouts(int rTo, int cTo, int rTO, int rcTo);

        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "setTerminateTimeoutsMs")]
        public static extern uint SetTerminateTimeoutsMs(int rTo, int cTo, int rTO, int rcTo);

        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "trackAppStart")]
        public static extern uint TrackAppStart();

        [DllImport(reaper_DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "trackAppStop")]
        public static extern uint TrackAppStop();

        #endregion
        #region Constant

        /// <summary>
        /// Shared by every reaper import in this class, so the library name is set in one place.
        /// </summary>
        private const string reaper_DLL = "reaper_u.dll";

        #endregion
        #region Windows API
        /// <summary>
        /// The callback shape EnumWindows expects; returning false stops the enumeration, and
        /// returning true moves on to the next window.
        /// </summary>
        public delegate bool WNDENUMPROC(IntPtr hwnd, uint lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool EnumWindows(WNDENUMPROC lpEnumFunc, uint lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, ref uint lpdwProcessId);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("kernel32.dll")]
        public static extern void SetLastError(uint dwErrCode);

        /// <summary>
        /// Maps a boxed uint process id to a boxed IntPtr. Lookups must also use a uint key,
        /// because a boxed int with the same value would not match.
        /// </summary>
        static private Hashtable processWnd = new Hashtable();

        public Avatar()
        {
            if (processWnd == null)
                processWnd = new Hashtable();
        }

        /// <summary>   获得当前窗体所属进程的主窗体句柄  </summary>
        public static IntPtr GetCurrentWindowHandle()
        {
            IntPtr hWindow = IntPtr.Zero;
            var pid = (uint)System.Diagnostics.Process.GetCurrentProcess().Id;
            // A cached handle is reused only while IsWindow still confirms it; a destroyed window
            // falls through to a fresh enumeration.
            object hWnd = processWnd[pid];
            if (hWnd != null)
            {
                hWindow = (IntPtr)hWnd;
                if (hWindow != IntPtr.Zero && IsWindow(hWindow))
                    return hWindow;
                hWindow = IntPtr.Zero;
            }

            // EnumWindows returns false both when it fails and when the callback stops it. The
            // callback sets the last error to 0, so a zero code here means a window was found and
            // stored. If no window matches, EnumWindows returns true and IntPtr.Zero is returned.
            if (!EnumWindows(EnumWindowsProc, pid))
                if (Marshal.GetLastWin32Error() == 0)
                {
                    hWnd = processWnd[pid];
                    if (hWnd != null)
                        hWindow = (IntPtr)hWnd;
                }

            return hWindow;
        }

        private static bool EnumWindowsProc(IntPtr hwnd, uint lParam)
        {
            uint pid = 0;
            // Only windows whose GetParent result is zero are checked, and the pid carried in
            // lParam is compared with each window's owning process id.
            if (GetParent(hwnd) == IntPtr.Zero)
            {
                GetWindowThreadProcessId(hwnd, ref pid);
                if (pid == lParam)
                {
                    processWnd[pid] = hwnd;
                    // Clearing the error code marks this early stop as success for the
                    // GetLastWin32Error check in GetCurrentWindowHandle.
                    SetLastError(0);
                    return false;    // found the window
                }
            }

            return true;            // keep enumerating
        }

        #endregion
    }
}
