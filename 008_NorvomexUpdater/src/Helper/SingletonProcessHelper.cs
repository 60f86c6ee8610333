/*
 * Decides whether this process may keep running as a single instance, by looking for another
 * process with the same name. ActiveExistProcessIfThereIsAny is the entry point: it calls
 * __IsCurrentInstanceRunnable. That method compares the other process's WMI owner, from
 * __GetProcessUserName, with the interactive user reported by Win32_ComputerSystem, from
 * __GetLoginName. When another instance belongs to the same user, its window is restored and
 * brought to the foreground; otherwise the result is only logged.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;

using NLog;

namespace Norvomex.Updater.Helper
{
    class SingletonProcessHelper
    {
        static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        [DllImport("User32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);
        [DllImport("user32.dll")]
        public static extern int BringWindowToTop(IntPtr hwnd);

        /// <summary>
        /// Returns true only when no other same-named process was found. WindowName is a fallback
        /// window title for FindWindow, used when the existing process reports no main window
        /// handle. Any exception yields false, so a failed check never permits a second instance.
        /// </summary>
        public static bool ActiveExistProcessIfThereIsAny(out bool isUnderSameUser, string WindowName = "")
        {
            bool bIsRunnable = false;
            isUnderSameUser = false;

            try
            {
                Process oExistingProcess = null;
                bIsRunnable = __IsCurrentInstanceRunnable(out isUnderSameUser, out oExistingProcess);
                //if the new process is under user, do the following checking
                if (!bIsRunnable)
                {
                    if (!isUnderSameUser)
                    {
                        Logger.Error("Show warning cause existing process {0} in another user.", oExistingProcess.Id);
                    }
                    else
                    {
                        Logger.Info("Activate existing process {0} cause in same user.", oExistingProcess.Id);
                        // A zero MainWindowHandle means the process exposes no main window through
                        // Process, so the window is located by its title instead.
                        if (oExistingProcess.MainWindowHandle == IntPtr.Zero && !string.IsNullOrEmpty(WindowName))
                        {
                            IntPtr hmainHwnd = FindWindow(null, WindowName);
                            if (hmainHwnd != IntPtr.Zero)
                            {
                                // 9 is the Win32 SW_RESTORE command, which restores a minimized
                                // window before it is given focus.
                                ShowWindow(hmainHwnd, 9);
                                SetForegroundWindow(hmainHwnd);
                            }
                        }
                        //display the main window of the existing process
                        ShowWindow(oExistingProcess.MainWindowHandle, 9);
                        SetForegroundWindow(oExistingProcess.MainWindowHandle);
                    }
                }
            }
            catch (Exception E)
            {
                bIsRunnable = false;
                Logger.Error(E, "ActiveExistProcessIfThereIsAny: Caught unexpected exception");
            }

            return bIsRunnable;
        }

        /// <summary>
        /// Runs a WMI Win32_Process query for the PID and invokes GetOwner on the first match,
        /// returning its User value. It returns "" when no process matches and "Guest" on access
        /// denial. A ManagementException sets isOOBE and leaves the name as "".
        /// </summary>
        static private string __GetProcessUserName(int pID, ref bool isOOBE)
        {
            string sUserName = "";
            SelectQuery oQuery = new SelectQuery("Select * from Win32_Process WHERE processID=" + pID);
            using (ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(oQuery))
            try
            {
                using (ManagementObjectCollection oResults = oSearcher.Get())
                foreach (ManagementObject oManagementObject in oResults)
                {
                    ManagementBaseObject oInvokeParameters = null;
                    oInvokeParameters = oManagementObject.GetMethodParameters("GetOwner");
                    // A process ID matches at most one Win32_Process row, so only the first result
                    // is read.
                    sUserName = oManagementObject.InvokeMethod("GetOwner", oInvokeParameters, null)["User"].ToString();
                    break;
                }
            }
            catch (UnauthorizedAccessException)
            {
                sUserName = "Guest";
            }
            catch (ManagementException)
            {
                isOOBE = true;
            }
            catch
            {
                sUserName = "";  //cannot get a username under Norton Family as child's process
            }
            return sUserName;
        }

        /// <summary>
        /// Takes UserName from the first Win32_ComputerSystem instance and strips any domain
        /// prefix. It returns "Guest" on access denial and "" on any other failure, including a
        /// null UserName.
        /// </summary>
        static private string __GetLoginName()
        {
            string sLoginName = string.Empty;
            try
            {
                using (ManagementClass oManagementClass = new ManagementClass("Win32_ComputerSystem"))
                using (ManagementObjectCollection oInstances = oManagementClass.GetInstances())
                foreach (ManagementObject oManagementObject in oInstances)
                {
                    sLoginName = oManagementObject["UserName"].ToString();
                    break;
                }
                int nDomainIndex = sLoginName.LastIndexOf('\\');
                if (-1 != nDomainIndex)
                {
                    sLoginName = sLoginName.Substring(nDomainIndex + 1);
                }
            }
            catch (UnauthorizedAccessException)
            {
                sLoginName = "Guest";
            }
            catch
            {
                sLoginName = "";
            }

            return sLoginName;
        }

        /// <summary>
        /// Stays runnable (true) when only this process has its name. Otherwise it takes the first
        /// listed process whose Id differs, reports it through oExistingProcess and returns false.
        /// On an exception it returns false with bIsUnderSameUser true and no process.
        /// </summary>
        static private bool __IsCurrentInstanceRunnable(out bool bIsUnderSameUser, out Process oExistingProcess)
        {
            bool bIsRunnable = true;
            bIsUnderSameUser = true;
            oExistingProcess = null;
            try
            {
                Process oCurrentProcess = Process.GetCurrentProcess();
                Process[] aoRunningProcesses = Process.GetProcessesByName(oCurrentProcess.ProcessName);
                //if there is another running instance
                if (null != aoRunningProcesses && 1 < aoRunningProcesses.Length)
                {
                    string sCurrentUserName = __GetLoginName();
                    Logger.Info("There are {0} instance(s) running now, current user is {1}, current process is {2}.", aoRunningProcesses.Length, sCurrentUserName, oCurrentProcess.Id);
                    foreach (Process oProcess in aoRunningProcesses)
                    {
                        bool isOOBE = false;
                        if (oCurrentProcess.Id != oProcess.Id)
                        {
                            bIsRunnable = false;
                            string sOtherUserName = __GetProcessUserName(oProcess.Id, ref isOOBE);
                            // Exact, case-sensitive comparison; the "" or "Guest" fallbacks from
                            // failed lookups take part in it as ordinary names.
                            bIsUnderSameUser = (sOtherUserName == sCurrentUserName);

                            oExistingProcess = oProcess;

                            Logger.Info("Existing process {0} is running under user {1} now.", oProcess.Id, sOtherUserName);
                            break;
                        }
                    }
                }
            }
            catch (Exception E)
            {
                bIsRunnable = false;
                bIsUnderSameUser = true;
                oExistingProcess = null;
                Logger.Error(E, "__IsCurrentInstanceRunnable: Caught unexpected exception");
            }

            return bIsRunnable;
        }
    }
}
