/*
 * Controls a hosted wireless network through a service reached over a local named pipe. Each
 * static member forwards its call to one shared proxy, which the ServiceProxy getter creates on
 * first use. When the proxy's channel faults, a replacement is built in its place.
 * IsHostedNetworkStarted tracks only the start and stop calls made through this class, and Close
 * shuts down the current proxy.
 */
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Norvomex.Foundation.Service;

namespace Norvomex.Foundation.Helper
{
    public static class HostedNetworkHelper
    {
        public const string HOTSPOT_SVC_URI = "net.pipe://localhost/NorvoMex.HotspotSvc";

        private static readonly Binding Binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);

        private static readonly EndpointAddress Address = new EndpointAddress(HOTSPOT_SVC_URI);

        private static HostedNetworkProxy proxy;

        private static HostedNetworkProxy ServiceProxy
        {
            get
            {
                // The proxy is created only when first needed, so reading a property never finds
                // it null. Failures raised while building it reach the caller.
                if (proxy == null)
                {
                    InitializeClient();
                }
                return proxy;
            }
        }

        private static void InitializeClient()
        {
            // On a fault, the handler runs this method with the faulted proxy still stored, so
            // that proxy is aborted here before it is replaced.
            if (proxy != null)
            {
                proxy.Abort();
            }
            var created = new HostedNetworkProxy(Binding, Address);
            // The handler reassigns the static field, so any code still holding the old proxy
            // keeps the faulted instance. A proxy whose channel cannot be made is not kept.
            created.InnerChannel.Faulted += delegate
            {
                InitializeClient();
            };
            proxy = created;
        }

        public static bool? IsHostedNetworkAvailable { get; set; }

        public static string HostedNetworkSSID
        {
            get
            {
                return ServiceProxy.GetHostedNetworkName();
            }
            set
            {
                ServiceProxy.SetHostedNetworkName(value);
            }
        }

        public static string HostedNetworkPresharedKey
        {
            get
            {
                return ServiceProxy.GetHostedNetworkKey();
            }
            set
            {
                ServiceProxy.SetHostedNetworkKey(value);
            }
        }

        public static string HostedNetworkAuthentication
        {
            get
            {
                return ServiceProxy.GetHostedNetworkAuthAlgorithm();
            }
        }

        public static bool IsHostedNetworkStarted { get; set; }

        public static void StartHostedNetwork()
        {
            ServiceProxy.StartHostedNetwork();
            // The flag is set only after the service call returns. If the call throws, the flag
            // keeps its previous value.
            IsHostedNetworkStarted = true;
        }

        public static void StopHostedNetwork()
        {
            ServiceProxy.StopHostedNetwork();
            IsHostedNetworkStarted = false;
        }

        public static void RestartHostedNetwork()
        {
            // Stop runs before start. If stopping throws, start is not attempted, and
            // IsHostedNetworkStarted stays unchanged.
            StopHostedNetwork();
            StartHostedNetwork();
        }

        public static void SetIPAddress(IPAddress ip, IPAddress mask)
        {
            ServiceProxy.SetIPAddress(ip, mask);
        }

        public static void Close()
        {
            try
            {
                // If Close throws, Abort tears the channel down. Only a proxy already made is
                // closed; none is created for it.
                proxy?.Close();
            }
            catch
            {
                proxy.Abort();
            }
        }
    }
}
