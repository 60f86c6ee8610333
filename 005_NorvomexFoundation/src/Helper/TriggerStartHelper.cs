using System;
using System.Diagnostics.Eventing;
using System.ServiceProcess;
using NLog;
using Norvomex.Foundation.Service.Model;

namespace Norvomex.Foundation.Helper
{
    /// <summary>
    /// Starts and stops the hotspot service through its custom-event triggers: the installer
    /// registers the service to start on an event of the provider ServiceStartGuid and to stop on
    /// one of ServiceStopGuid, so a user without rights to control services can still do both.
    /// </summary>
    public static class TriggerStartHelper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static readonly Guid ServiceStartGuid = new Guid("59a6513b-6913-4ac7-a438-5ca108aadaaa");

        public static readonly Guid ServiceStopGuid = new Guid("ce57e138-b67e-4a86-859f-e7a073e644cf");

        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Returns true once the service runs; false when it is not installed, does not start in
        /// time, or this is not Windows.
        /// </summary>
        public static bool StartService()
        {
            try
            {
                using (var controller = new ServiceController(HotspotService.ServiceName))
                {
                    if (controller.Status != ServiceControllerStatus.Running)
                    {
                        WriteTriggerEvent(ServiceStartGuid);
                        controller.WaitForStatus(ServiceControllerStatus.Running, StartTimeout);
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "StartService: {0} did not start", HotspotService.ServiceName);
                return false;
            }
        }

        public static void StopService()
        {
            try
            {
                WriteTriggerEvent(ServiceStopGuid);
            }
            catch (Exception e)
            {
                Logger.Error(e, "StopService: trigger event failed");
            }
        }

        private static void WriteTriggerEvent(Guid providerId)
        {
            using (var provider = new EventProvider(providerId))
            {
                provider.WriteMessageEvent(String.Empty);
            }
        }
    }
}
