/*
 * Owns the process-wide EasyPlus COM device object and the discovery object obtained from it. The
 * static constructor creates the device object and records an IPC init measurement with
 * ParameterHelper around the first CreateDiscovery call, logging instead of throwing if that
 * fails. EPBaseDiscovery returns the cached discovery object, calling CreateDiscovery again while
 * it is still null, and GetLocalDeviceInfo forwards to the device object.
 */
namespace Norvomex.Foundation
{
    using System;
    using System.Runtime.InteropServices;
    using EasyPlusDiscoveryComLib;
    using Norvomex.Common.Log;
    using WrappedReaper;

    internal static class EPBaseDiscoveryCreator
    {
        /// <summary>
        /// Created first in the static constructor; GetLocalDeviceInfo and CreateDiscovery both
        /// call through it.
        /// </summary>
        private static EPBaseDeviceCom _EPBaseDeviceClass;

        private static EPBaseDiscoveryCom _EPBaseDiscovery;

        /// <summary>
        /// Serializes CreateDiscovery so concurrent first accesses create and Init only one
        /// discovery object.
        /// </summary>
        private static readonly object _discoveryLock = new object();

        public static EPBaseDiscoveryCom EPBaseDiscovery
        {
            get
            {
                // Unlocked check for the common case; CreateDiscovery checks again under the lock.
                // While creation keeps failing, callers receive null rather than an exception.
                if (_EPBaseDiscovery == null)
                {
                    try
                    {
                        CreateDiscovery();
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
                    }
                }
                return _EPBaseDiscovery;
            }
        }

        private static void CreateDiscovery()
        {
            lock (_discoveryLock)
            {
                if (_EPBaseDiscovery != null)
                {
                    return;
                }
                // Both flags are combined into one request, matching the two discovery types that
                // GetSoftApDiscoveryInfo in DeviceDiscover accepts.
                EPBaseDiscoveryCom discovery = _EPBaseDeviceClass.GetDiscoveryObject(EPDiscoveryType.EP_DISCOVERY_SOFTAP_DATA_SHARING | EPDiscoveryType.EP_DISCOVERY_IP_MULTICAST);
                int initValue = 100;
                discovery.Init("Evritra.NorvomexApp", ref initValue);
                // Assigned only after Init returns, so a throwing Init leaves the field null for
                // the next attempt.
                _EPBaseDiscovery = discovery;
            }
        }

        /// <summary>
        /// Returns the COM call's result code; DeviceDiscover.GetNetWorkInfo treats 0 as success
        /// and only then reads devinfo.
        /// </summary>
        public static int GetLocalDeviceInfo (ref EPDeviceInfoCom devinfo)
        {
            return _EPBaseDeviceClass.GetLocalDeviceInfo(out devinfo);
        }

        /// <summary>
        /// Runs once on first use; if init fails, the exception is logged and EPBaseDiscovery
        /// creation is tried again on its next access.
        /// </summary>
        static EPBaseDiscoveryCreator()
        {
            // Outside the try: if this throws, the static constructor fails and every later use of
            // the class raises TypeInitializationException.
            _EPBaseDeviceClass = new EPBaseDeviceComClass();
            try
            {
                Logger.Log(string.Format("Create EPBaseDiscovery instance and initialize it."), LOGSEVERITY.DETAIL);
                Logger.Log(string.Format("Call EasyPlus COM API - _instance = new EPBaseDiscovery() and _instance.Init('Evritra.NorvomexApp', 100)"), LOGSEVERITY.DETAIL);

                ParameterHelper helper = new ParameterHelper(AnyShareAction.IPCInitAction);
                EPDeviceInfoCom localDeviceInfo = new EPDeviceInfoCom();
                GetLocalDeviceInfo(ref localDeviceInfo);
                // The measurement is tagged with the device type and OS type joined by an
                // underscore, plus the device model.
                helper.Start(localDeviceInfo.DeviceType.ToString() + "_" + localDeviceInfo.OsType, localDeviceInfo.DeviceModel);

                CreateDiscovery();

                Logger.Log(string.Format("Create EPHotspotDiscovery instance finished."), LOGSEVERITY.DETAIL);

                // Stop(0) runs only on the success path; an exception above jumps straight to the
                // catch.
                helper.Stop(0);
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
            }
        }
    }
}
