using System;
using System.Net;
using Norvomex.Foundation.Native;

namespace Norvomex.Foundation.Service
{
    /// <summary>
    /// What the hotspot service drives: the WLAN hosted network, or a replacement loaded by name
    /// on systems without it.
    /// </summary>
    public abstract class HostedNetworkManagerBase : IDisposable
    {
        /// <summary>
        /// Whether hosted networking is allowed on this machine (netsh "mode=allow").
        /// </summary>
        public abstract bool IsHostedNetworkAllowed { get; }

        public abstract string GetHostedNetworkName();

        public abstract void SetHostedNetworkName(string name);

        public abstract string GetHostedNetworkKey();

        public abstract void SetHostedNetworkKey(string key);

        public abstract string GetHostedNetworkAuthAlgorithm();

        public abstract NativeMethods.WlanHostedNetworkState GetHostedNetworkStatus();

        public abstract bool StartHostedNetwork();

        public abstract bool StopHostedNetwork();

        public abstract void SetIPAddress(IPAddress ipAddress, IPAddress mask);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
