/*
 * Runs as a Windows service that publishes the hosted-network contract over a local named pipe,
 * together with a metadata-exchange endpoint; when started from a console it installs or
 * uninstalls itself instead. Main picks the path: under the service control manager, OnStart
 * builds and opens the host, and OnStop and OnShutdown close it. Closed hosts are set back to
 * null, so the stop helpers can run more than once.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Configuration.Install;
using Microsoft.Win32;
using NLog;
using Norvomex.Foundation;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.Native;
using Norvomex.Foundation.Service;
using Norvomex.Foundation.Service.Model;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Norvomex.Service
{
    /// <summary>
    /// Windows service that hosts the hotspot control endpoint; its ServiceName must equal the one
    /// the installer registers, "uNorvoMexSvc".
    /// </summary>
    class CoreService : ServiceBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Base address for the pipe; clients on the same machine connect here, and metadata is
        /// served at "mex" relative to it.
        /// </summary>
        public const string HOTSPOT_SVC_URI = "net.pipe://localhost/NorvoMex.HotspotSvc";

        private static readonly Uri HostedNetworkServiceBaseAddress = new Uri(HOTSPOT_SVC_URI);
        /// <summary>
        /// Static, so the same mex binding and metadata behavior instances are added to each host
        /// that StartHostedNetworkService builds.
        /// </summary>
        private static readonly CustomBinding MexBinding =
            (CustomBinding)MetadataExchangeBindings.CreateMexNamedPipeBinding();
        private static readonly ServiceMetadataBehavior MetadataBehavior = new ServiceMetadataBehavior();

        private ServiceHost hostedNetworkServiceHost;
        private ServiceHost applicationServiceHost;

        private readonly NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);

        private const string MexRelativeAddress = "mex";
        private System.ComponentModel.IContainer components = null;

        public CoreService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            StartHostedNetworkService();
        }

        /// <summary>
        /// Stops both hosts and logs the time taken at Trace level; each stop helper returns at
        /// once if its host is already null.
        /// </summary>
        protected override void OnStop()
        {
            Stopwatch sw = Stopwatch.StartNew();

            StopHostedNetworkService();
            StopApplicationService();

            sw.Stop();
            Logger.Trace("OnStop: Stopped in {0}ms", sw.ElapsedMilliseconds);
        }

        /// <summary>
        /// Called at system shutdown because InitializeComponent sets CanShutdown; it closes only
        /// the hosted-network host.
        /// </summary>
        protected override void OnShutdown()
        {
            Stopwatch sw = Stopwatch.StartNew();

            StopHostedNetworkService();

            sw.Stop();
            Logger.Trace("OnShutdown: Stopped in {0}ms", sw.ElapsedMilliseconds);
        }

        private void StartHostedNetworkService()
        {
            // Closes a host left from an earlier start so that two hosts do not sit on the same
            // pipe address.
            if (hostedNetworkServiceHost != null)
            {
                hostedNetworkServiceHost.Close();
            }

            hostedNetworkServiceHost = new ServiceHost(typeof(HostedNetworkService), HostedNetworkServiceBaseAddress);
            hostedNetworkServiceHost.Description.Behaviors.Add(MetadataBehavior);
            // WCF puts a ServiceBehaviorAttribute in every service host's description, so Find
            // returns it here; this setting sends server exception details to clients inside
            // faults.
            hostedNetworkServiceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>().IncludeExceptionDetailInFaults = true;
            // An empty relative address places the contract endpoint at the base address itself.
            hostedNetworkServiceHost.AddServiceEndpoint(typeof(IHostedNetworkService), binding, String.Empty);
            hostedNetworkServiceHost.AddServiceEndpoint(typeof(IMetadataExchange), MexBinding, MexRelativeAddress);
            // All endpoints and behaviors must be added before Open, because the description
            // cannot change once the host is open.
            hostedNetworkServiceHost.Open();
        }

        private void StopHostedNetworkService()
        {
            if (hostedNetworkServiceHost == null)
            {
                return;
            }

            hostedNetworkServiceHost.Close();
            hostedNetworkServiceHost = null;
        }

        private void StopApplicationService()
        {
            if (applicationServiceHost == null)
            {
                return;
            }

            applicationServiceHost.Close();
            applicationServiceHost = null;
        }

        public static void Main(string[] args)
        {
            if (Environment.UserInteractive)
            {
                // Arguments are joined with no separator, so only "/i" or "/u" match, even when
                // split across arguments; any other input, including none, does nothing and exits
                // with code 0.
                string parameter = string.Concat(args);
                try
                {
                    switch (parameter)
                    {
                        case "/i":
                            // InstallHelper runs this assembly's installers and finds
                            // ProjectInstaller through its RunInstaller attribute.
                            ManagedInstallerClass.InstallHelper(new[] { Assembly.GetExecutingAssembly().Location });
                            break;
                        case "/u":
                            ManagedInstallerClass.InstallHelper(new[] { "/u", Assembly.GetExecutingAssembly().Location });
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // The full exception is logged, its message is written to standard error, and
                    // the exit code is set to 1.
                    Logger.Error("Main: install/uninstall failed: {0}", ex);
                    Console.Error.WriteLine(ex.Message);
                    Environment.ExitCode = 1;
                }
            }
            else
            {
                // Run blocks until the service control manager stops the service.
                ServiceBase.Run(new ServiceBase[] { new CoreService() });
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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanShutdown = true;
            this.ServiceName = "uNorvoMexSvc";

        }

        #endregion
    }
}
