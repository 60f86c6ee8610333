using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Discovery;
using Xunit;

namespace Norvomex.Tests.FoundationCore
{
    /// <summary>
    /// A peer is played by a socket on 127.0.0.2 that sends presence datagrams to the discovery's
    /// fixed port. The local device is given the loopback address only, so nothing leaves this
    /// machine.
    /// </summary>
    [Collection("FoundationPorts")]
    public class LANDiscoveryTests
    {
        private readonly ConcurrentQueue<Tuple<CoreDevice, CoreDeviceStatus>> events = new ConcurrentQueue<Tuple<CoreDevice, CoreDeviceStatus>>();

        [Fact]
        public void PeersAreFoundUpdatedAndDropped()
        {
            CoreLocalDevice.Instance.EndPoints = new[] { new CoreEndPoint("127.0.0.1") };
            LANDiscovery discovery = LANDiscovery.Instance;
            discovery.DeviceStatusChanged += OnDeviceStatusChanged;
            // The discovery's workers would count as pending operations of xunit's
            // synchronization context and keep the run waiting, so they start outside it.
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            discovery.StartListen();
            discovery.StartSearch();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                using (var peer = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
                {
                    string id = Guid.NewGuid().ToString("N");

                    // Sent until heard, since the listener binds its port on a worker thread.
                    Tuple<CoreDevice, CoreDeviceStatus> first = null;
                    Assert.True(CoreManagerTests.WaitFor(() => Send(peer, id, "Desk-B", true) && events.TryDequeue(out first)));
                    Assert.Equal(CoreDeviceStatus.Online, first.Item2);
                    CoreDevice found = first.Item1;
                    Assert.Equal("Desk-B", found.Name);
                    Assert.Equal(CoreDeviceType.Desktop, found.DeviceType);
                    Assert.Equal(IPAddress.Parse("127.0.0.2"), found.CurrentEndPoint.EndPoint.Address);

                    Send(peer, id, "Desk-B2", true);
                    Assert.Equal("Desk-B2", Next(id, CoreDeviceStatus.Online).Name);

                    Send(peer, id, "Desk-B2", false);
                    Next(id, CoreDeviceStatus.Offline);

                    // A peer that falls silent is dropped by the next sweep of the 30 s cleaner.
                    Send(peer, id, "Desk-B2", true);
                    Next(id, CoreDeviceStatus.Online).LastSeen = DateTime.Now.AddSeconds(-31);
                    Assert.Equal("Desk-B2", Next(id, CoreDeviceStatus.Offline, 35000).Name);

                    // A stop closes the port at once, so the peer is no longer heard; listening
                    // again binds it afresh.
                    discovery.StopListening();
                    Send(peer, id, "Desk-B3", true);
                    Assert.False(CoreManagerTests.WaitFor(() => events.TryDequeue(out first), 1000));
                    SynchronizationContext.SetSynchronizationContext(null);
                    discovery.StartListen();
                    SynchronizationContext.SetSynchronizationContext(context);
                    Assert.True(CoreManagerTests.WaitFor(() => Send(peer, id, "Desk-B3", true) && events.TryDequeue(out first)));
                    Send(peer, id, "Desk-B3", false);
                    Next(id, CoreDeviceStatus.Offline);
                }
            }
            finally
            {
                discovery.DeviceStatusChanged -= OnDeviceStatusChanged;
                discovery.StopSearching();
            }
        }

        private void OnDeviceStatusChanged(CoreDevice device, CoreDeviceStatus status)
        {
            events.Enqueue(Tuple.Create(device, status));
        }

        private CoreDevice Next(string id, CoreDeviceStatus status, int milliseconds = 5000)
        {
            Tuple<CoreDevice, CoreDeviceStatus> next = null;
            Assert.True(CoreManagerTests.WaitFor(() => events.TryDequeue(out next) && next.Item1.ID == id, milliseconds));
            Assert.Equal(status, next.Item2);
            return next.Item1;
        }

        private static bool Send(UdpClient peer, string id, string name, bool online)
        {
            string json = "{\"packet_type\":\"presence\",\"msg_type\":\"user_presence\",\"from\":\"" + id +
                          "\",\"nickname\":\"" + name + "\",\"user_icon\":3,\"presence\":" + (online ? "true" : "false") +
                          ",\"secure\":false,\"os_type\":\"windows\",\"os_ver\":10,\"device_category\":\"pc\"," +
                          "\"device_type\":\"Desktop\",\"device_model\":\"PC\",\"port\":\"2999\",\"status\":\"RECEIVE\"}";
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            peer.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, 55526));
            return true;
        }
    }
}
