using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Norvomex.Foundation.Native;

namespace Norvomex.Foundation.Service
{
    /// <summary>
    /// WCF client of the hotspot service.
    /// </summary>
    public class HostedNetworkProxy : ClientBase<IHostedNetworkService>, IHostedNetworkService
    {
        public HostedNetworkProxy(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public string GetHostedNetworkName()
        {
            return Channel.GetHostedNetworkName();
        }

        public void SetHostedNetworkName(string name)
        {
            Channel.SetHostedNetworkName(name);
        }

        public string GetHostedNetworkKey()
        {
            return Channel.GetHostedNetworkKey();
        }

        public void SetHostedNetworkKey(string key)
        {
            Channel.SetHostedNetworkKey(key);
        }

        public string GetHostedNetworkAuthAlgorithm()
        {
            return Channel.GetHostedNetworkAuthAlgorithm();
        }

        public NativeMethods.WlanHostedNetworkState GetHostedNetworkStatus()
        {
            return Channel.GetHostedNetworkStatus();
        }

        public bool StartHostedNetwork()
        {
            return Channel.StartHostedNetwork();
        }

        public bool StopHostedNetwork()
        {
            return Channel.StopHostedNetwork();
        }

        public void SetIPAddress(IPAddress ipAddress, IPAddress mask)
        {
            Channel.SetIPAddress(ipAddress, mask);
        }
    }
}
