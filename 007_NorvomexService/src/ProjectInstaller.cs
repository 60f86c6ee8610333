/*
 * Registers the service with the service control manager to run as LocalSystem. After installation
 * on Windows 7 or later, AfterInstall adds two custom-event launch triggers through
 * ChangeServiceConfig2, keyed by the start and stop GUIDs from TriggerStartHelper.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.Native;
using Environment = System.Environment;

namespace Norvomex.Service
{
    /// <summary>
    /// RunInstaller(true) lets ManagedInstallerClass.InstallHelper, called from CoreService.Main,
    /// find and run this installer.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        private void serviceInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            if (Environment.OSVersion.IsWindows7OrAbove())
            {
                SetServiceTriggerOnCustomEvent(serviceInstaller.ServiceName);
            }
        }

        /// <summary>
        /// Builds an unmanaged SERVICE_TRIGGER_INFO that describes two triggers and applies it to
        /// the handle held by the ServiceController; a failed call throws a Win32Exception carrying
        /// the captured error code.
        /// </summary>
        private void SetServiceTriggerOnCustomEvent(string serviceName)
        {
            using (ServiceController controller = new ServiceController(serviceName))
            {
                // Each trigger's subtype is a pointer to a GUID, so the GUID is copied into
                // unmanaged memory first.
                IntPtr startGuid = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(System.Guid)));
                Marshal.StructureToPtr(TriggerStartHelper.ServiceStartGuid, startGuid, false);

                IntPtr stopGuid = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(System.Guid)));
                Marshal.StructureToPtr(TriggerStartHelper.ServiceStopGuid, stopGuid, false);

                // A cDataItems value of 0 means the trigger has no data items to match.
                NativeMethods.ServiceTrigger start = new NativeMethods.ServiceTrigger
                {
                    dwTriggerType = NativeMethods.ServiceTriggerType.Custom,
                    dwAction = NativeMethods.ServiceTriggerAction.ServiceStart,
                    pTriggerSubtype = startGuid,
                    cDataItems = 0,
                };

                NativeMethods.ServiceTrigger stop = new NativeMethods.ServiceTrigger
                {
                    dwTriggerType = NativeMethods.ServiceTriggerType.Custom,
                    dwAction = NativeMethods.ServiceTriggerAction.ServiceStop,
                    pTriggerSubtype = stopGuid,
                    cDataItems = 0,
                };

                // Both trigger structs sit back to back in one block: the start trigger at offset
                // 0 and the stop trigger one struct size further on, which matches cTriggers = 2.
                IntPtr triggerMem = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeMethods.ServiceTrigger)) * 2);
                Marshal.StructureToPtr(start, triggerMem, false);
                Marshal.StructureToPtr(stop, triggerMem + Marshal.SizeOf(typeof(NativeMethods.ServiceTrigger)), false);

                NativeMethods.ServiceTriggerInfo sti = new NativeMethods.ServiceTriggerInfo
                {
                    cTriggers = 2,
                    pTriggers = triggerMem,
                    pReserved = IntPtr.Zero
                };

                IntPtr stiMem = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeMethods.ServiceTriggerInfo)));
                Marshal.StructureToPtr(sti, stiMem, false);

                bool result = NativeMethods.ChangeServiceConfig2(controller.ServiceHandle.DangerousGetHandle(),
                    NativeMethods.ServiceConfig2InfoLevel.LaunchTrigger, stiMem);
                // The error code is read right after the native call, before FreeHGlobal or any
                // other call can overwrite it.
                int hr = Marshal.GetLastWin32Error();

                // These blocks are freed before the result is checked, so they are released
                // whether the call succeeds or fails.
                Marshal.FreeHGlobal(triggerMem);
                Marshal.FreeHGlobal(stiMem);

                if (!result)
                {
                    throw new Win32Exception(hr);
                }
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();
            // 
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            // 
            // serviceInstaller
            // 
            this.serviceInstaller.Description = "NorvoMex Hotspot Service";
            this.serviceInstaller.DisplayName = "NorvoMex Hotspot Service";
            this.serviceInstaller.ServiceName = "uNorvoMexSvc";
            this.serviceInstaller.AfterInstall += new InstallEventHandler(this.serviceInstaller_AfterInstall);
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new Installer[] {
                this.serviceProcessInstaller,
                this.serviceInstaller});
        }

        #endregion
    }
}
