/*
 * Decides at startup whether this process may keep running when another process with the same name
 * already exists. It finds the other process by name and gets its owning account through the WMI
 * Win32_Process GetOwner method. It compares that account with the interactive user from
 * Win32_ComputerSystem, and when the two match it restores and foregrounds the existing window
 * through user32 calls. Any second instance means this one should not run, whoever owns it; only
 * the handling differs. Errors during the checks also give a false result.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using Norvomex.Common.Log;

namespace Norvomex.Helper
{
    class SingletonProcessHelper
    {
        /// <summary>
        /// user32 imports used to bring the other instance's main window forward.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        
        [DllImport("User32.dll")]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);
        
        [DllImport("User32.dll")]
        public static extern int BringWindowToTop(IntPtr hwnd);
        
        /// <summary>
        /// Returns true only when no other same-named process was found. If that process belongs to
        /// the same user, its window is restored and given focus. If it belongs to another user,
        /// the method only logs and leaves any warning to the caller. isUnderSameUser tells the
        /// caller which case occurred, and any exception gives false.
        /// </summary>
        public static bool ActiveExistProcessIfThereIsAny(out bool isUnderSameUser)
        {
            bool bCanRun = false;
            isUnderSameUser = false;
            try
            { 
                Process existingProccess = null;
                bCanRun = __IsCurrentInstanceRunnable(out isUnderSameUser, out existingProccess);
                if (!bCanRun)
                {
                    if (!isUnderSameUser)
                    {
                        Logger.Log(String.Format("Show warning cause existing process {0} in another user.",existingProccess.Id), LOGSEVERITY.ERROR);
                    }
                    else
                    {
                        Logger.Log(String.Format("Activate existing process {0} cause in same user.", existingProccess.Id));
                        // Show command 9 restores a minimized window, so the window is visible
                        // before SetForegroundWindow brings it to the front.
                        ShowWindow(existingProccess.MainWindowHandle, 9);
                        SetForegroundWindow(existingProccess.MainWindowHandle);
                    }
                }
            }
            catch (Exception e)
            {
                bCanRun = false;
                Logger.Log(String.Format("Got exception={0}.", e.Message), LOGSEVERITY.ERROR);
            }
            return bCanRun;
        }

        /// <summary>
        /// Returns the owner account name of the process with the given id, read through GetOwner
        /// on the first matching Win32_Process. GetOwner reports the domain separately, so the name
        /// has no domain part. Access denied gives Guest, a ManagementException sets isOOBE and
        /// leaves the name empty, and any other error gives an empty string. The temporary WMI
        /// objects are disposed in the finally blocks.
        /// </summary>
        static string __GetProcessUserName(int pID, ref bool isOOBE)
        {
            string name = "";
            SelectQuery query = new SelectQuery("Select * from Win32_Process WHERE processID=" + pID);
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection results = null;
            try
            {
                results = searcher.Get();
                foreach (ManagementObject disk in results)
                {
                    ManagementBaseObject outPut = null;
                    ManagementBaseObject inPut = null;
                    try
                    {
                        inPut = disk.GetMethodParameters("GetOwner");
                        outPut = disk.InvokeMethod("GetOwner", inPut, null);
                        name = outPut["User"].ToString();
                    }
                    finally
                    {
                        if (outPut != null) outPut.Dispose();
                        if (inPut != null) inPut.Dispose();
                        disk.Dispose();
                    }
                    break;
                }
            }
            catch(UnauthorizedAccessException )
            {
                name = "Guest";
            } 
            catch (ManagementException)
            {
                isOOBE = true;
            }
            catch (Exception)
            {
                name = "";
            }
            finally
            {
                if (results != null) results.Dispose();
                searcher.Dispose();
            }

            return name;
        }

        static string __GetLoginName()
        {
            string loginName = string.Empty;
            ManagementClass klass = null;
            ManagementObjectCollection classObjects = null; 
            try
            {
                klass = new ManagementClass("Win32_ComputerSystem");
                classObjects = klass.GetInstances();
                foreach (ManagementObject obj in classObjects)
                {
                    loginName = obj["UserName"].ToString();
                    break;
                }
                // Disposed and set to null here so the finally block does not dispose them a
                // second time.
                classObjects.Dispose();
                klass.Dispose();
                klass = null;
                classObjects = null;

                int index = loginName.LastIndexOf('\\');
                if (-1 != index)
                {
                    loginName = loginName.Substring(index+1);
                }
            }
            catch (UnauthorizedAccessException)
            {
                return "Guest"; 
            }
            catch (Exception)
            {
                return "";
            }
            finally
            {
                if (classObjects != null) classObjects.Dispose();
                if (klass != null) klass.Dispose();
            }

            return loginName;
        }
        
        /// <summary>
        /// Any other process with the current process name counts as another instance, so one match
        /// is enough to return false. The first process with a different id is chosen, and its
        /// owner is compared with the login name as plain strings. On an exception the result is
        /// false, with no process returned and the same-user flag set to true.
        /// </summary>
        static private bool __IsCurrentInstanceRunnable(out bool bIsUnderSameUser, 
                                                        out Process oExistingProcess)
        {
            bool bCanRun = true;
            bIsUnderSameUser = true;
            oExistingProcess = null;
            try
            {
                Process curInstance = Process.GetCurrentProcess();
                // The result includes this process too, which is why more than one match is needed
                // before looking further.
                Process[] allProcesses = Process.GetProcessesByName(curInstance.ProcessName);
                if (null != allProcesses && 1 < allProcesses.Length)
                {
                    string curUserName = __GetLoginName();
                    Logger.Log(String.Format("There are {0} instance(s) running now, current user is {1}, current process is {2}.", allProcesses.Length, curUserName, curInstance.Id));
                    
                    foreach (Process existinstance in allProcesses)
                    {
                        bool bIsOOBE = false;
                        if (curInstance.Id != existinstance.Id)
                        {
                            bCanRun = false;

                            string existingUserName = __GetProcessUserName(existinstance.Id, ref bIsOOBE);
                            bIsUnderSameUser = (existingUserName == curUserName); 

                            oExistingProcess = existinstance;
                            Logger.Log(String.Format("Existing process {0} is running under user {1} now.", existinstance.Id, existingUserName));

                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                bCanRun = false;
                bIsUnderSameUser = true;
                oExistingProcess = null;
                Logger.Log(String.Format("Got exception={0}.", e.Message), LOGSEVERITY.ERROR);
            }

            return bCanRun;
        }
    }
}
