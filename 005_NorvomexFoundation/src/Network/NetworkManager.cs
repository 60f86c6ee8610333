namespace Norvomex.Foundation.Network
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Timers;

    using NLog;

    using Norvomex.Foundation.Core;
    using Norvomex.Foundation.Helper;
    using Norvomex.Foundation.Helper.Wlan;
    using Norvomex.Foundation.Interface;
    using Norvomex.Foundation.Native;

    /// <summary>
    /// Wireless networks through the WLAN service and the hosted network through the hotspot
    /// service. Where there is no wireless adapter, nothing is found and every join fails.
    /// </summary>
    public class NetworkManager : IManageNetwork
    {
        private const string NorvomexSsidPrefix = "Norvomex-";

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static readonly Lazy<NetworkManager> instance = new Lazy<NetworkManager>(() => new NetworkManager());

        private readonly Dictionary<string, CoreNetwork> networks = new Dictionary<string, CoreNetwork>();

        private readonly Timer searchTimer = new Timer(5000);

        private string previousProfile;

        private NetworkManager()
        {
            searchTimer.Elapsed += (sender, args) => Search();
        }

        public static NetworkManager Instance
        {
            get { return instance.Value; }
        }

        public event Action<CoreNetwork, bool> NetworkAvailabilityChanged;

        public event Action<string, CoreNetworkConnectionStatus> NetworkConnectionStatusChanged;

        public string HostedNetworkName
        {
            get { return CoreLocalDevice.Instance.GetHostedNetworkSSID(); }
        }

        public bool IsWlanSupported
        {
            get { return CoreLocalDevice.Instance.WirelessAdapter != null; }
        }

        public void ConnectNetwork(CoreNetwork network, string password)
        {
            var adapter = CoreLocalDevice.Instance.WirelessAdapter;
            OnConnectionStatusChanged(network.SSID, CoreNetworkConnectionStatus.Connecting);
            try
            {
                previousProfile = previousProfile ?? CoreLocalDevice.Instance.ConnectedWirelessSSID;
                string profile = network.IsOpen
                                     ? WirelessProfileHelper.GenerateTempPhoneHotportProfile(network.SSID, password)
                                     : WirelessProfileHelper.GenerateTempProfile(network.SSID, password);
                adapter.SetProfile(WlanProfileFlags.AllUser, profile, true);
                adapter.Connect(WlanConnectionMode.Profile, Dot11BssType.Infrastructure, network.SSID);
                OnConnectionStatusChanged(network.SSID, CoreNetworkConnectionStatus.Connected);
            }
            catch (Exception e)
            {
                Logger.Error(e, "ConnectNetwork: {0}", network.SSID);
                OnConnectionStatusChanged(network.SSID, CoreNetworkConnectionStatus.Failed);
            }
        }

        public void DisconnectNetwork(CoreNetwork network)
        {
            OnConnectionStatusChanged(network.SSID, CoreNetworkConnectionStatus.Disconnectting);
            RecoverPreviousConnectedNetwork();
            OnConnectionStatusChanged(network.SSID, CoreNetworkConnectionStatus.Disconnected);
        }

        /// <summary>
        /// Joins again the network this PC was on before the first ConnectNetwork.
        /// </summary>
        public void RecoverPreviousConnectedNetwork()
        {
            if (string.IsNullOrEmpty(previousProfile))
            {
                return;
            }
            try
            {
                CoreLocalDevice.Instance.WirelessAdapter.Connect(WlanConnectionMode.Profile, Dot11BssType.Infrastructure, previousProfile);
                previousProfile = null;
            }
            catch (Exception e)
            {
                Logger.Error(e, "RecoverPreviousConnectedNetwork: {0}", previousProfile);
            }
        }

        public NativeMethods.WlanHostedNetworkState GetHostedNetworkStatus()
        {
            if (HostedNetworkHelper.IsHostedNetworkAvailable != true)
            {
                return NativeMethods.WlanHostedNetworkState.Unavailable;
            }
            return HostedNetworkHelper.IsHostedNetworkStarted
                       ? NativeMethods.WlanHostedNetworkState.Active
                       : NativeMethods.WlanHostedNetworkState.Idle;
        }

        /// <summary>
        /// Starts the hosted network under this PC's hotspot name with the password given.
        /// </summary>
        public bool StartHostedNetworkWith(string password, bool isCustom)
        {
            try
            {
                HostedNetworkHelper.HostedNetworkSSID = CoreLocalDevice.Instance.AutoHostspotSSID;
                HostedNetworkHelper.HostedNetworkPresharedKey = password;
                HostedNetworkHelper.StartHostedNetwork();
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e, "StartHostedNetworkWith");
                return false;
            }
        }

        public void StopHostedNetwork()
        {
            try
            {
                HostedNetworkHelper.StopHostedNetwork();
            }
            catch (Exception e)
            {
                Logger.Error(e, "StopHostedNetwork");
            }
        }

        public void StartSearchNorvomexHostedNetwork()
        {
            searchTimer.Start();
        }

        public void StopSearchNorvomexHostedNetwork()
        {
            searchTimer.Stop();
        }

        /// <summary>
        /// One scan: networks that came into range are reported as true, those gone as false.
        /// </summary>
        private void Search()
        {
            var found = new Dictionary<string, CoreNetwork>();
            try
            {
                var adapter = CoreLocalDevice.Instance.WirelessAdapter;
                if (adapter != null)
                {
                    string connected = CoreLocalDevice.Instance.ConnectedWirelessSSID;
                    foreach (var available in adapter.GetAvailableNetworkList(WlanGetAvailableNetworkFlags.IncludeAllAdhocProfiles))
                    {
                        string ssid = available.dot11Ssid.ToString();
                        if (ssid.Length == 0 || found.ContainsKey(ssid))
                        {
                            continue;
                        }
                        bool isPC = ssid.StartsWith(NorvomexSsidPrefix, StringComparison.Ordinal);
                        found[ssid] = new CoreNetwork
                        {
                            SSID = ssid,
                            BSSID = ssid,
                            Name = isPC ? ssid.Substring(NorvomexSsidPrefix.Length) : ssid,
                            Avatar = CoreAvatar.More,
                            DeviceType = isPC ? CoreDeviceType.Desktop : CoreDeviceType.ANDROID_WIFIAP,
                            IsOpen = !available.securityEnabled,
                            ConnectionStatus = ssid == connected
                                                   ? CoreNetworkConnectionStatus.Connected
                                                   : CoreNetworkConnectionStatus.Connectable
                        };
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Trace("Search: {0}", e.Message);
            }

            List<CoreNetwork> added, removed;
            lock (networks)
            {
                added = found.Keys.Where(ssid => !networks.ContainsKey(ssid)).Select(ssid => found[ssid]).ToList();
                removed = networks.Keys.Where(ssid => !found.ContainsKey(ssid)).Select(ssid => networks[ssid]).ToList();
                networks.Clear();
                foreach (var pair in found)
                {
                    networks.Add(pair.Key, pair.Value);
                }
            }
            var handler = NetworkAvailabilityChanged;
            if (handler != null)
            {
                added.ForEach(network => handler(network, true));
                removed.ForEach(network => handler(network, false));
            }
        }

        private void OnConnectionStatusChanged(string ssid, CoreNetworkConnectionStatus status)
        {
            var handler = NetworkConnectionStatusChanged;
            if (handler != null)
            {
                handler(ssid, status);
            }
        }
    }
}
