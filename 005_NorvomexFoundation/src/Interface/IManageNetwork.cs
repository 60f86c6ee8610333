namespace Norvomex.Foundation.Interface
{
    using System;

    using Norvomex.Foundation.Core;
    using Norvomex.Foundation.Native;
    using Norvomex.Foundation.Network;

    /// <summary>
    /// Joins and leaves wireless networks and runs this PC's hosted network.
    /// </summary>
    public interface IManageNetwork
    {
        /// <summary>
        /// A network came into range (true) or went out of range (false).
        /// </summary>
        event Action<CoreNetwork, bool> NetworkAvailabilityChanged;

        event Action<string, CoreNetworkConnectionStatus> NetworkConnectionStatusChanged;

        string HostedNetworkName { get; }

        bool IsWlanSupported { get; }

        void ConnectNetwork(CoreNetwork network, string password);

        void DisconnectNetwork(CoreNetwork network);

        NativeMethods.WlanHostedNetworkState GetHostedNetworkStatus();

        bool StartHostedNetworkWith(string password, bool isCustom);

        void StopHostedNetwork();

        void StartSearchNorvomexHostedNetwork();

        void StopSearchNorvomexHostedNetwork();

        void RecoverPreviousConnectedNetwork();
    }
}
