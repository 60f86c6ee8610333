namespace Norvomex.Foundation.Network
{
    using Norvomex.Foundation.Core;

    /// <summary>
    /// A wireless network in range: a PC's hosted network or a phone's hotspot.
    /// </summary>
    public class CoreNetwork
    {
        public string Name { get; set; }

        public string SSID { get; set; }

        public string BSSID { get; set; }

        public CoreAvatar Avatar { get; set; }

        public CoreDeviceType DeviceType { get; set; }

        public CoreNetworkConnectionStatus ConnectionStatus { get; set; }

        public bool IsOpen { get; set; }

        public bool IsSecured
        {
            get { return !IsOpen; }
        }
    }
}
