namespace Norvomex.Foundation.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Reflection;

    using NLog;

    using Norvomex.Foundation.Helper;
    using Norvomex.Foundation.Helper.Wlan;

    /// <summary>
    /// This PC as a device. Its ID, name, avatar and secure flag are kept in the configuration,
    /// and its endpoints are the local IPv4 addresses that are up, read anew on every enumeration.
    /// </summary>
    public class CoreLocalDevice : CoreDevice
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static readonly Lazy<CoreLocalDevice> instance = new Lazy<CoreLocalDevice>(() => new CoreLocalDevice());

        private WlanClient wlanClient;

        private CoreLocalDevice()
        {
            Model = Environment.MachineName;
            OSType = "windows";
            OSVersion = Environment.OSVersion.Version.ToString();
            DeviceType = CoreDeviceType.Desktop;
            DownloadPort = Servlets.HttpServerStarter.Port.ToString();
            QRCodeMask = Guid.NewGuid().ToString("N").Substring(0, 8);
            Version = (Assembly.GetEntryAssembly() ?? typeof(CoreLocalDevice).Assembly).GetName().Version;
            EndPoints = from adapter in NetworkInterface.GetAllNetworkInterfaces()
                        where adapter.OperationalStatus == OperationalStatus.Up
                              && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback
                        from address in adapter.GetIPProperties().UnicastAddresses
                        where address.Address.AddressFamily == AddressFamily.InterNetwork
                        select new CoreEndPoint(new IPEndPoint(address.Address, Discovery.LANDiscovery.UdpBroadcastPort)) { Name = adapter.Name, IsWorking = true };
            NetworkConnectivityStatusIndicator.InternetAvailabilityChanged += available => OnEvent(InternetAvailabilityChanged);
        }

        public enum HotspotPwdType
        {
            MD5Format
        }

        public static CoreLocalDevice Instance
        {
            get { return instance.Value; }
        }

        /// <summary>
        /// Raised when the name, avatar or secure flag changes.
        /// </summary>
        public event EventHandler DeviceInfoChanged;

        public event EventHandler InternetAvailabilityChanged;

        public override string ID
        {
            get { return ConfigurationManager.CurrentConfiguration.UserID; }
            set { ConfigurationManager.CurrentConfiguration.UserID = value; }
        }

        public override string Name
        {
            get { return ConfigurationManager.CurrentConfiguration.UserName; }
            set
            {
                ConfigurationManager.CurrentConfiguration.UserName = value;
                OnEvent(DeviceInfoChanged);
            }
        }

        public override CoreAvatar Avatar
        {
            get { return ConfigurationManager.CurrentConfiguration.Avatar; }
            set
            {
                ConfigurationManager.CurrentConfiguration.Avatar = value;
                OnEvent(DeviceInfoChanged);
            }
        }

        public override bool IsSecured
        {
            get { return ConfigurationManager.CurrentConfiguration.IsSecured; }
            set
            {
                ConfigurationManager.CurrentConfiguration.IsSecured = value;
                OnEvent(DeviceInfoChanged);
            }
        }

        public Version Version { get; private set; }

        /// <summary>
        /// The first wireless adapter, or null where there is none or no WLAN service.
        /// </summary>
        public WlanClient.WlanInterface WirelessAdapter
        {
            get
            {
                try
                {
                    if (wlanClient == null)
                    {
                        wlanClient = new WlanClient();
                    }
                    return wlanClient.Interfaces.FirstOrDefault();
                }
                catch (Exception e)
                {
                    Logger.Trace("WirelessAdapter: {0}", e.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// The profile of the wireless network this PC is joined to, or null.
        /// </summary>
        public string ConnectedWirelessSSID
        {
            get
            {
                var adapter = WirelessAdapter;
                return adapter != null && adapter.InterfaceState == WlanInterfaceState.Connected
                           ? adapter.CurrentConnection.profileName
                           : null;
            }
        }

        public string HotspotSSID
        {
            get { return GetHostedNetworkSSID(); }
        }

        /// <summary>
        /// The hotspot password set in the settings, else the one derived from the hotspot name.
        /// </summary>
        public string HotspotPWD
        {
            get
            {
                string stored = ConfigurationManager.CurrentConfiguration.Contrasenya;
                return string.IsNullOrEmpty(stored)
                           ? HotspotSSIDHelper.GetHotSpotPassWord(GetNorvomexHotspotSSID(HotspotPwdType.MD5Format))
                           : HotspotSSIDHelper.DecryptDES(stored);
            }
        }

        public string AutoHostspotSSID
        {
            get { return GetNorvomexHotspotSSID(HotspotPwdType.MD5Format); }
        }

        /// <summary>
        /// What a phone reads from the QR code: hotspot name, password and this PC's mask.
        /// </summary>
        public string QuickScanText
        {
            get { return string.Join("#", new[] { HotspotSSID, HotspotPWD, QRCodeMask }); }
        }

        public string GetNorvomexHotspotSSID(HotspotPwdType type)
        {
            return "Norvomex-" + Name;
        }

        /// <summary>
        /// The hosted network's name from the hotspot service, or empty when the service is absent.
        /// </summary>
        public string GetHostedNetworkSSID()
        {
            try
            {
                return HostedNetworkHelper.HostedNetworkSSID;
            }
            catch (Exception e)
            {
                Logger.Trace("GetHostedNetworkSSID: {0}", e.Message);
                return string.Empty;
            }
        }

        private void OnEvent(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
