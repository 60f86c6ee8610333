/*
 * Bridges the EasyPlus COM discovery object to the app's discovery interfaces through one
 * process-wide instance created by the static constructor. The instance registers itself as the
 * COM listener, so device and status callbacks arrive on its IEPDiscoveryListenerCom methods and
 * are re-raised as the DeviceUpdated, DiscoveryExceptionReceived and DiscoveryStatusChanged
 * events. Start records the name and avatar, pushes them to AnyShare, and starts COM discovery
 * plus a repeating timer that refreshes the device list; Stop halts both. IsEnable turns the local
 * SoftAP advertisement on or off, sending the stored name, avatar and Mode as app info first, and
 * Update re-applies them by toggling it.
 */
namespace Norvomex.Foundation.Discovery
{
    using System;
    using System.Collections.Generic;
    using System.Timers;

    using EasyPlusDiscoveryComLib;

    using Norvomex.Common.Data;
    using Norvomex.Common.DTO;
    using Norvomex.Common.Log;
    using Norvomex.Common.Type;

    using Norvomex.Discovery.Adapter;
    using Norvomex.Discovery.Adapter.Type;

    using WrappedReaper;
    using NorvomexSdk;

    using SdkShareType = NorvomexSdk.ShareType;

    internal class DeviceDiscover : IDeviceDiscovery, IDeviceDiscoverable, IEPDiscoveryListenerCom
    {
        /// <summary>
        /// Set once by the static constructor; DeviceDiscoverableCreator and DeviceDiscoveryCreator
        /// both return this same object.
        /// </summary>
        public static DeviceDiscover Current { get; private set; }

        /// <summary>
        /// Field initializers run before the constructor body, so this fetch, which triggers
        /// EPBaseDiscoveryCreator's one-time COM setup on first use, happens before the listener is
        /// registered.
        /// </summary>
        private EPBaseDiscoveryCom _EPBaseDiscovery = EPBaseDiscoveryCreator.EPBaseDiscovery;

        private bool _IsEnable;

        /// <summary>
        /// Created in the constructor but started only by Start and halted by Stop;
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so RefreshDeviceList is
        /// called off the caller's thread.
        /// </summary>
        private Timer _timer;
        private EPDeviceInfoCom _LocalDeviceInfo;

        #region ParametHelper
        /// <summary>
        /// Built for DiscoverDeviceAction; Start begins it with "AP" and OnDeviceStatusChanged
        /// calls Stop(0) on each DEVICE_FOUND.
        /// </summary>
        ParameterHelper paramHelper;
        #endregion

        #region Construct & Dispose

        /// <summary>
        /// Runs once per application domain before Current is first read, so the private
        /// constructor is called a single time.
        /// </summary>
        static DeviceDiscover()
        {
            Current = new DeviceDiscover();
        }

        /// <summary>
        /// Registers with COM first, then defaults Name to the machine name until Start or Update
        /// replaces it, and prepares a 5000 ms auto-resetting timer without starting it.
        /// </summary>
        private DeviceDiscover()
        {
            Logger.Log(string.Format("Call EasyPlus COM API - _EPHotspotDiscovery.RegisterDiscoveryListener(this)"), LOGSEVERITY.DETAIL);
            _EPBaseDiscovery.RegisterDiscoveryListener(this);

            Name = System.Environment.MachineName;

            _timer = new Timer(5000); 
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
            _timer.AutoReset = true;

            EPBaseDiscoveryCreator.GetLocalDeviceInfo(ref _LocalDeviceInfo);
            paramHelper = new ParameterHelper(AnyShareAction.DiscoverDeviceAction);
        }

        /// <summary>
        /// Asks COM to refresh its device list on each tick; exceptions are logged here and the
        /// timer keeps firing because AutoReset is true.
        /// </summary>
        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                _EPBaseDiscovery.RefreshDeviceList();
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message);
            }
        }
        #endregion

        #region Implementing [IDeviceDiscovery]

        private const int _REFRESH_ERROR_CODE = 20;
        private const int TIMEINTERVAL = 5000;


        /// <summary>
        /// Raised from OnDeviceStatusChanged on the COM callback's thread; each event carries fresh
        /// lists, at most one of which holds the single affected device.
        /// </summary>
        public event EventHandler<DeviceUpdatedEventArgs> DeviceUpdated;

        /// <summary>
        /// Raised only when a discovery status callback carries a code other than NO_ERR.
        /// </summary>
        public event EventHandler<DiscoveryExceptionEventArgs> DiscoveryExceptionReceived;

        /// <summary>
        /// Raised for every discovery status callback, after DiscoveryExceptionReceived when there
        /// is an error code.
        /// </summary>
        public event EventHandler<DiscoveryStatusEventArgs> DiscoveryStatusChanged;

        /// <summary>
        /// Write-only from outside; sent as the SoftAP friendly name in IsEnable and as the
        /// AnyShare user name in Start and on SERVICE_START_SUCCESS.
        /// </summary>
        public string Name { private get; set; }

        /// <summary>
        /// Read only when enabling: its integer value becomes the SoftAP compatibility mode, and
        /// PC_SOFTAP selects the SoftAp user status while any other value selects SoftApAndWifi.
        /// </summary>
        public DiscoveryModeType Mode { get; set; }

        /// <summary>
        /// Write-only from outside; holds the enum's default value until Start or Update sets it,
        /// and is sent to COM and AnyShare as an int.
        /// </summary>
        public AvatarType Avatar { private get; set; }

        public bool IsEnable
        {
            get
            {
                return _IsEnable;
            }
            set
            {
                // Setting the current value does nothing, so enabling while already enabled does
                // not resend a changed name or avatar; Update gets around this by turning it off
                // then on.
                if (value != _IsEnable)
                {
                    try
                    {
                        // The flag changes before the COM calls and is restored below if one of
                        // them throws, so a later set of the same value tries again.
                        _IsEnable = value;
                        Logger.Log(string.Format("Need to {0} SoftAP with IsEnable value <{1}>.", value ? "Set up" : "Tear down", value), LOGSEVERITY.DETAIL);

                        if (value)
                        {
                            // Enabling switches AnyShare to multicast, publishes app info, sets
                            // the local user status and only then makes the device discoverable.
                            AnyShare.Current.SetConnectType(ConnectType.MULTICAST);
                            Logger.Log("Set connecttype = ipmulticast", LOGSEVERITY.DETAIL);

                            Logger.Log(string.Format("Before setup SoftAP, need to set app info devicename=<{0}>, avatarId=<{1}>.", Name, Avatar.ToString()), LOGSEVERITY.DETAIL);

                            Logger.Log(string.Format("Call EasyPlus COM API _EPBaseDiscovery.SetAppInfo(ref appInfo)."), LOGSEVERITY.DETAIL);
                            EPAppInfoCom appInfo = new EPAppInfoCom();
                            appInfo.AppName               = string.Empty;
                            appInfo.AppID                 = string.Empty;
                            appInfo.discoveryContent      = string.Empty;
                            appInfo.EvritraID              = string.Empty;
                            appInfo.friendlyName          = this.Name;
                            appInfo.avatarID              = (int)this.Avatar;
                            // The mask tells COM which fields of appInfo to apply: avatar,
                            // friendly name and compatibility mode; the empty string fields are
                            // not among the masked ones.
                            appInfo.maskAppInfo           = (int)EPAppInfoMask.APPINFO_AVATARID | (int)EPAppInfoMask.APPINFO_FRINDLYNAME | (int)EPAppInfoMask.APPINFO_COMPATIBILITY_MODE;

                            #region For cleverconn switch mode
                            appInfo.compatibilityModeOfSoftAP = (int)this.Mode;
                            #endregion For cleverconn switch mode

                            // App info is set before SetDiscoverable below, so the advertised name
                            // and avatar are current when the SoftAP comes up.
                            _EPBaseDiscovery.SetAppInfo(ref appInfo);

                            #region For anyshare Local User Status
                            if (Mode == DiscoveryModeType.PC_SOFTAP)
                            {
                                AnyShare.Current.SetLocalUserStatus(SdkShareType.SoftAp);
                            }
                            else
                            {
                                AnyShare.Current.SetLocalUserStatus(SdkShareType.SoftApAndWifi);
                            }
                            #endregion For anyshare Local User Status
                        }
                        else
                        {
                            // Disabling only resets the user status to SoftApAndWifi before
                            // SetDiscoverable(false); app info and connect type are left as they
                            // were.
                            AnyShare.Current.SetLocalUserStatus(SdkShareType.SoftApAndWifi);
                        }

                        Logger.Log(string.Format("Now {0} SoftAP with IsEnable value <{1}>...", value ? "Set up" : "Tear down", value), LOGSEVERITY.DETAIL);
                        Logger.Log(string.Format("Before calling EasyPlus COM API _EPBaseDiscovery.SetDiscoverable(value)."), LOGSEVERITY.DETAIL);
                        // If this throws after the AnyShare calls above have run, those calls are
                        // not undone; only _IsEnable is restored in the catch.
                        _EPBaseDiscovery.SetDiscoverable(value);
                        Logger.Log(string.Format("After calling EasyPlus COM API _EPBaseDiscovery.SetDiscoverable(value)."), LOGSEVERITY.DETAIL);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(string.Format("Got Exception - {0}", ex.Message), LOGSEVERITY.ERROR);
                        _IsEnable = !value;
                    }
                }
            }
        }

        /// <summary>
        /// Stores name and avatar for later enable and status callbacks, then starts COM discovery
        /// before the refresh timer and the measurement; if StartDiscovery throws, the timer and
        /// paramHelper are not started and the error is only logged.
        /// </summary>
        public void Start(string name, AvatarType avatarId)
        {
            try
            {
                this.Name = name;
                this.Avatar = avatarId;

                Logger.Log(string.Format("Before start scanning devices(SoftAPs), need to Set User Info into AnyShare module..."), LOGSEVERITY.DETAIL);
                Logger.Log(string.Format("Call EasyPlus COM API - UserManagerCreator.GetInstance().SetUserInfo(Name, (long)AvatarId)"), LOGSEVERITY.DETAIL);
                AnyShare.Current.SetUserInfoAsync(this.Name, (int)this.Avatar);

                Logger.Log(string.Format("Start scanning devices(SoftAPs) around..."), LOGSEVERITY.DETAIL);
                Logger.Log(string.Format("Call EasyPlus COM API - _EPHotspotDiscovery.StartDiscovery()"), LOGSEVERITY.DETAIL);
                _EPBaseDiscovery.StartDiscovery();
                _timer.Start();

                paramHelper.Start("AP");
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
            }
        }

        /// <summary>
        /// Stops the timer before StopDiscovery so the periodic refresh ends first; IsEnable and
        /// the listener registration are unchanged.
        /// </summary>
        public void Stop()
        {
            try
            {
                Logger.Log(string.Format("Stop scanning devices(SoftAPs) around..."), LOGSEVERITY.DETAIL);
                Logger.Log(string.Format("Call EasyPlus COM API - _EPHotspotDiscovery.StopDiscovery()"), LOGSEVERITY.DETAIL);
                _timer.Stop();
                _EPBaseDiscovery.StopDiscovery();
            }
            catch (Exception e)
            {
                Logger.Log("Get Exception: " + e.Message, LOGSEVERITY.ERROR);
            }
        }

        #endregion

        #region Implementing [IDeviceDiscoverable]

        /// <summary>
        /// Toggling through false forces the setter to run its full enable path with the new
        /// values. If the device was disabled, the first set does nothing and the second enables;
        /// if disabling throws, _IsEnable is restored to true and the second set becomes a no-op.
        /// </summary>
        public void Update(string name, AvatarType avatar)
        {
            Name = name;
            Avatar = avatar;

            IsEnable = false;
            IsEnable = true;
        }

        /// <summary>
        /// Queries fresh local device info rather than the copy taken at construction; the ref
        /// arguments keep their incoming values unless the call returns 0. WifiId and LanId receive
        /// the DNS suffixes of the Wi-Fi and LAN adapters.
        /// </summary>
        public void GetNetWorkInfo(ref string SoftApSSID, ref string WifiId, ref string LanId)
        {
            try
            {
                EPDeviceInfoCom localDeviceInfo = new EPDeviceInfoCom();
                if (EPBaseDiscoveryCreator.GetLocalDeviceInfo(ref localDeviceInfo) == 0)
                {
                    SoftApSSID = localDeviceInfo.ssid;
                    WifiId = localDeviceInfo.ipMulticastInfo.wifiAdapter.dnsSuffix;
                    LanId = localDeviceInfo.ipMulticastInfo.lanAdapter.dnsSuffix;

                    Logger.Log("DeviceDiscover.GetNetWorkInfo SoftApSSID = " + SoftApSSID + " WifiId = " + WifiId + " LanId = " + LanId,
                        LOGSEVERITY.DETAIL);
                }
            }
            catch (Exception e)
            {
                Logger.LogMethodException(e.Message);
            }
        }
        #endregion

        #region Implementing [IUninitializable]

        /// <summary>
        /// Only uninitializes the shared COM discovery object; the timer is left to Stop.
        /// </summary>
        public void Release()
        {
            try
            {
                Logger.Log("_EPBaseDiscovery.Uninit() IN", LOGSEVERITY.DETAIL);
                _EPBaseDiscovery.Uninit();
                Logger.Log("_EPBaseDiscovery.Uninit() OUT", LOGSEVERITY.DETAIL);
            }
            catch (Exception e)
            {
                Logger.Log(string.Format("_EPBaseDiscovery.Uninit() Got Exception - {0}", e.Message), LOGSEVERITY.ERROR);
            }
        }
        #endregion

        #region Implementing [IEPDiscoveryListenerCom]

        /// <summary>
        /// Looks up the SoftAP or multicast entry for deviceId and, when one exists, raises
        /// DeviceUpdated with that device in the list matching the status; no entry means no event.
        /// </summary>
        public void OnDeviceStatusChanged(EPDeviceStatus deviceStatus, string deviceId)
        {
            try
            {
                var addList = new List<DeviceInfo>();
                var remList = new List<DeviceInfo>();
                var updList = new List<DeviceInfo>();

                EPDiscoveryInfoCom? info = GetSoftApDiscoveryInfo(deviceId);
                if (info != null)
                {
                    // The third constructor argument is passed as null, and the device type and
                    // discovery type enums are converted to their names with ToString.
                    DeviceInfo device_info = new DeviceInfo(
                        info.Value.DeviceID,
                        info.Value.DeviceName,
                        null,
                        (AvatarType)info.Value.avatarID,
                        info.Value.DeviceType.ToString(),
                        info.Value.DeviceModel,
                        info.Value.OsType,
                        info.Value.OsVersion,
                        info.Value.discoveryType.ToString());
                    switch (deviceStatus)
                    {
                        case EPDeviceStatus.DEVICE_LOST: remList.Add(device_info); Logger.Log(string.Format("Device <{0}> was disappeared.", device_info.Name), LOGSEVERITY.DETAIL); break;
                        // Each DEVICE_FOUND ends the discovery measurement with Stop(0), including
                        // devices found after the first.
                        case EPDeviceStatus.DEVICE_FOUND: addList.Add(device_info); paramHelper.Stop(0); Logger.Log(string.Format("Device <{0}> was found.", device_info.Name), LOGSEVERITY.DETAIL); break;
                        case EPDeviceStatus.DEVICE_UPDATE: updList.Add(device_info); Logger.Log(string.Format("Device <{0}> was updated.", device_info.Name), LOGSEVERITY.DETAIL); break;
                    }
                    // Raised even for a status outside the three cases, in which case all three
                    // lists are empty.
                    OnDeviceUpdated(addList, remList, updList);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Got Exception - {0}", ex.Message), LOGSEVERITY.ERROR);
            }
        }

        /// <summary>
        /// Exactly one branch runs: a non-NO_ERR code raises the exception event even if status is
        /// SERVICE_START_SUCCESS, so AnyShare is not initialized in that case. With
        /// SERVICE_START_SUCCESS and NO_ERR, user info is resent and InitChannelAPSsid is called
        /// before DiscoveryStatusChanged is raised.
        /// </summary>
        public void OnDiscoveryStatusChanged(EPDiscoveryStatus status, int customErrorCode)
        {
            try
            {
                Logger.Log(string.Format("Got changed status <{0}>.", status.ToString()), LOGSEVERITY.DETAIL);
                if (customErrorCode != (int)EPCustomErrorCodeType.NO_ERR)
                {
                    Logger.Log(string.Format("Got errorcode <{0}> and throw to caller by callback - DiscoveryExceptionReceived.", customErrorCode), LOGSEVERITY.DETAIL);
                    OnDiscoveryExceptionReceived((int)status, customErrorCode);
                }
                else if (status == EPDiscoveryStatus.SERVICE_START_SUCCESS)
                {
                    Logger.Log(string.Format("Cause SoftAP is on now, so need to start monitoring socket level connection requests later..."), LOGSEVERITY.DETAIL);
                    AnyShare.Current.SetUserInfoAsync(this.Name, (int)this.Avatar);
                    AnyShare.Current.InitChannelAPSsid();
                }
                else
                {
                    Logger.Log(string.Format("Cause SoftAP is off now, so need to stop monitoring socket level connection requests..."), LOGSEVERITY.DETAIL);
                }
                // Raised for every status; the EP status and error code are carried over by
                // numeric value into DiscoveryStatus and EPCustomErrorCodeType.
                OnDiscoveryStatusChanged((int)status, customErrorCode);
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
            }
        }

        public void OnMessageArrived(string fromDeviceId, string message)
        {
            Logger.Log(string.Format("For DeviceDiscoverable class, this callback is not implemented, when NorvoMex app can get implementation?"), LOGSEVERITY.DETAIL);
        }

        /// <summary>
        /// A nonzero code is logged only; no event is raised here.
        /// </summary>
        public void OnRefreshDeviceList(int errorCode)
        {
            try
            {
                if (errorCode != 0)
                {
                    Logger.Log(string.Format("Got errorcode <{0}> when refreshing device list, throw to caller by callback - DiscoveryExceptionEventArgs.", errorCode), LOGSEVERITY.DETAIL);
                }

            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the first entry whose type is SoftAP data sharing or IP multicast, or null when
        /// none matches or the COM call or the loop throws; a null array also ends in the catch
        /// through the foreach.
        /// </summary>
        private EPDiscoveryInfoCom? GetSoftApDiscoveryInfo(string deviceId)
        {
            EPDiscoveryInfoCom? info = null;
            try
            {
                Array info_array = null;
                int count = 0;
                _EPBaseDiscovery.GetDiscoveryInfo(deviceId, out info_array, ref count);
                foreach (object obj in info_array)
                {
                    // Unboxes each element; an element of another type throws
                    // InvalidCastException, which the catch turns into a null result.
                    EPDiscoveryInfoCom tmp = (EPDiscoveryInfoCom)obj;
                    if (tmp.discoveryType == EPDiscoveryType.EP_DISCOVERY_SOFTAP_DATA_SHARING ||
                        tmp.discoveryType == EPDiscoveryType.EP_DISCOVERY_IP_MULTICAST)
                    {
                        info = tmp;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
                info = null;
            }
            return info;
        }

        /// <summary>
        /// Each raiser checks for subscribers first, so with none attached the callback still
        /// completes without an event.
        /// </summary>
        private void OnDeviceUpdated(IEnumerable<DeviceInfo> addList, IEnumerable<DeviceInfo> remList, IEnumerable<DeviceInfo> updList)
        {
            if (DeviceUpdated != null)
            {
                DeviceUpdated(this, new DeviceUpdatedEventArgs(addList, remList, updList));
            }
        }

        private void OnDiscoveryExceptionReceived(int status, int customErrorCode)
        {
            if (DiscoveryExceptionReceived != null)
            {
                // The exception type is always NorvoMexException; the raw status and error code go
                // along unchanged.
                DiscoveryExceptionReceived(this, new DiscoveryExceptionEventArgs(DiscoveryExceptionType.NorvoMexException, status, customErrorCode));
            }
        }

        private void OnDiscoveryStatusChanged(int status, int customErrorCode)
        {
            if (DiscoveryStatusChanged != null)
            {
                DiscoveryStatusChanged(this, new DiscoveryStatusEventArgs((DiscoveryStatus)status, (EPCustomErrorCodeType)customErrorCode));
            }
        }

        #endregion
    }
}
