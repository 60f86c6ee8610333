/*
 * Holds the details of one network endpoint: the address and port, the network type, name, mask,
 * gateway, hardware address, DNS suffix and a working flag. The string constructor parses the
 * address and pairs it with the LAN discovery UDP broadcast port. ToString builds a compact
 * "type:address:gateway" key.
 */
namespace Norvomex.Foundation.Core
{
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Net.NetworkInformation;

    public class CoreEndPoint
    {
        public CoreEndPoint()
        {
        }

        public CoreEndPoint(string ip)
        {
            if (string.IsNullOrEmpty(ip))
            {
                throw new ArgumentNullException("ip");
            }
            // IPAddress.Parse throws if the text is not a valid address.
            var add = IPAddress.Parse(ip);
            this.EndPoint = new IPEndPoint(add, Discovery.LANDiscovery.UdpBroadcastPort);
        }

        public CoreEndPoint(IPEndPoint endpoint)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint");
            }
            this.EndPoint = endpoint;
        }

        public bool IsWorking { get; set; }

        public CoreNetworkType Type { get; set; }

        public string Name { get; set; }

        public IPEndPoint EndPoint { get; set; }

        public IPAddress Mask { get; set; }

        public IPAddress Gateway { get; set; }

        public PhysicalAddress PhysicalAddress { get; set; }

        public string DnsSuffix { get; set; }

        [DebuggerStepThrough]
        public override string ToString()
        {
            return string.Format("{0}:{1}:{2}", (int)this.Type, this.EndPoint.Address, this.Gateway);
        }
    }
}
