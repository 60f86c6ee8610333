/*
 * Discovers peer devices on the local network over UDP broadcast on one fixed port, and keeps a
 * table of the peers it has seen. Three independent background workers do the work: an advertiser
 * that announces this device, a searcher that sends probes, and a listener that answers probes and
 * records the replies and announcements it receives. Every change to the peer table goes through
 * cleanerLock, because the listener thread, the cleaner timer and Reset all touch it. A change to
 * the local device info or to the network address restarts the broadcast workers and forces all
 * known peers offline, and peers that go silent for 30 seconds are dropped by the timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;
using NLog;
using Norvomex.Foundation.Channels.UnsecureProtocol;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Interface;

namespace Norvomex.Foundation.Discovery
{
    /// <summary>
    /// Singleton reached through Instance; each Start method is guarded by its own flag, so
    /// repeated calls do not add workers.
    /// </summary>
    public class LANDiscovery : IDiscovery, IBroadcastable, ISearchable, IListenable, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by all three roles: broadcasts are sent to this port, the listener binds to it,
        /// and replies are addressed to it.
        /// </summary>
        internal const int UdpBroadcastPort = 55526;
        /// <summary>
        /// Back-off schedule in milliseconds between broadcast rounds; after the fourth round the
        /// last value (15000) repeats for as long as the worker runs.
        /// </summary>
        private static readonly int[] BroadcastIntervals = new[]{2000,4000,8000,15000};

        public event Action<CoreDevice,CoreDeviceStatus> DeviceStatusChanged;

        /// <summary>
        /// Period of the cleaner timer; the staleness check in the cleaner uses its own 30-second
        /// TimeSpan rather than this constant.
        /// </summary>
        const int EventInterval = 30000;
        /// <summary>
        /// Created on first access to Instance; the private constructor leaves no other way to
        /// build one.
        /// </summary>
        static LANDiscovery instance;
        bool disposed = false;
        /// <summary>
        /// Known peers keyed by CoreDevice.ID; read or written only while holding cleanerLock.
        /// </summary>
        private readonly Dictionary<string,CoreDevice> peers;
        /// <summary>
        /// Periodic sweep that evicts peers whose LastSeen is stale; stopped only by Dispose(true).
        /// </summary>
        readonly System.Timers.Timer cleanerTimer;
        private readonly IPEndPoint broadcastEndpoint = new IPEndPoint(IPAddress.Broadcast,UdpBroadcastPort);
        private BackgroundWorker advertiseBroadcaster;
        private BackgroundWorker searchBroadcaster;
        private BackgroundWorker listenerWorker;
        /// <summary>
        /// Kept so that StopListening, on the caller's thread, can close the socket that the
        /// listener worker is blocked on.
        /// </summary>
        private UdpClient listenerClient;
        private bool advertising;
        private bool searching;
        private bool listening;
        /// <summary>
        /// Guards peers in the cleaner, HandleStatusChanged and ForceOfflinePeersAfterReset; status
        /// events are raised while it is held, so handlers run inside the lock.
        /// </summary>
        private readonly object cleanerLock = new object();
        private readonly object advertiseLock = new object();
        private readonly object searchLock = new object();
        
        public static LANDiscovery Instance
        {
            get { return instance ?? (instance = new LANDiscovery()); }
        }

        private LANDiscovery()
        {
            peers = new Dictionary<string, CoreDevice>();
            // Both subscriptions stay in place for the life of the process; each notification
            // restarts any active broadcast loops and empties the peer table.
            CoreLocalDevice.Instance.DeviceInfoChanged += (sender, args) => Reset();
            NetworkChange.NetworkAddressChanged += (sender, args) => Reset();
            // Timer elapses on a thread-pool thread, so the sweep must take cleanerLock.
            cleanerTimer = new System.Timers.Timer(EventInterval);
            cleanerTimer.Elapsed += (sender, args) =>
            {
                var now = DateTime.Now;
                Monitor.Enter(cleanerLock);
                var offlines = new List<CoreDevice>();
                // A peer is stale when more than 30 s have passed since LastSeen: for example,
                // last seen at 10:00:00 and checked at 10:00:31 gives 31 s, which is evicted,
                // while 29 s is kept.
                foreach (var device in peers.Values.Where(device => now - device.LastSeen > new TimeSpan(0, 0, 30)))
                {
                    Logger.Warn("Elapsed: Device {0} was forced offline since it's {1}ms since last seen.", device.Name, EventInterval);
                    offlines.Add(device);
                    FireStatusChanged(device, CoreDeviceStatus.Offline);
                }
                // Removal is done in a second pass because the dictionary cannot be changed while
                // the first loop is enumerating it.
                foreach (var offline in offlines.Where(device => peers.ContainsKey(device.ID)))
                {
                    peers.Remove(offline.ID);
                }
                Monitor.Exit(cleanerLock);
            };
            cleanerTimer.Start();
        }

        /// <summary>
        /// Passes false, so only the disposed flag is set; the timer is left alone on the finalizer
        /// path.
        /// </summary>
        ~LANDiscovery()
        {
          Dispose(false);
        }

        /// <summary>
        /// Applies one observed status to the peer table under cleanerLock, raising an event only
        /// when the table actually changes.
        /// </summary>
        private void HandleStatusChanged(CoreDevice device, CoreDeviceStatus status)
        {
            Monitor.Enter(cleanerLock);
            switch (status)
            {
                case CoreDeviceStatus.Offline:
                    // An Offline report for an unknown ID is ignored; for a known one, the stored
                    // instance rather than the incoming one is passed to handlers.
                    if(peers.ContainsKey(device.ID))
                    {
                        var removeTarget = peers[device.ID];
                        FireStatusChanged(removeTarget, CoreDeviceStatus.Offline);
                        peers.Remove(removeTarget.ID);
                    }
                    break;
                case CoreDeviceStatus.Online:
                    // Three outcomes: a new ID is added and announced; the same device again only
                    // refreshes LastSeen and raises no event; a different device under a known ID
                    // replaces the entry and is announced as Online again.
                    if(!peers.ContainsKey(device.ID))
                    {
                        peers.Add(device.ID,device);
                        FireStatusChanged(device, CoreDeviceStatus.Online);
                    } 
                    else if (CoreDevice.IsSameDevice(peers[device.ID],device))
                    {
                        // This refresh is what stops the cleaner from evicting a peer that keeps
                        // replying.
                        peers[device.ID].LastSeen = device.LastSeen;
                    }
                    else
                    {
                        peers[device.ID] = device;
                        FireStatusChanged(device, CoreDeviceStatus.Online);
                    }
                    break;
            }
            Monitor.Exit(cleanerLock);
        }  

        #region Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern; only the timer is released here, and the workers and listener
        /// socket must be stopped through their Stop methods.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    cleanerTimer.Stop();
                    cleanerTimer.Close();
                }
                disposed = true;
            }
        }

        #endregion

        public void StartBroadcast()
        {
            if (advertising)
            {
                return;
            }
            advertising = true;
            InitializeBroadcaster();
        }

        /// <summary>
        /// Builds a new advertiser worker each time; Reset calls this right after cancelling the
        /// old one, and the old worker stops only when it next checks CancellationPending, which
        /// can be after its current sleep of up to 15 s.
        /// </summary>
        private void InitializeBroadcaster()
        {
            advertiseBroadcaster = new BackgroundWorker
                                       {
                                           WorkerSupportsCancellation = true
                                       };
            advertiseBroadcaster.DoWork += (sender, args) =>
                                               {
                                                   var worker = sender as BackgroundWorker;
                                                   if (worker == null)
                                                   {
                                                       return;
                                                   }
                                                   var interval = 0;
                                                   while(!worker.CancellationPending){
                                                       // Sockets are rebuilt every round from the current
                                                       // local endpoints, so a changed address is picked up
                                                       // on the next round; port 0 lets the OS choose a
                                                       // sending port.
                                                       var broadcasters = 
                                                         CoreLocalDevice.Instance.EndPoints.Select(e => new UdpClient(new IPEndPoint(e.EndPoint.Address, 0))
                                                                                                            { EnableBroadcast = true,MulticastLoopback=false}
                                                         ).ToList();
                                                       try
                                                       {
                                                                // Any send failure ends the round for the remaining
                                                                // endpoints and is swallowed; the finally block
                                                                // releases the lock and closes every socket.
                                                                Monitor.Enter(advertiseLock);
                                                                foreach (var broadcaster in broadcasters)
                                                                {
                                                                    var data =
                                                                        new PresenceMessage(CoreDevice.Empty, true,
                                                                                            PresenceStatus.RECEIVE);
                                                                    var bytes = Encoding.UTF8.GetBytes(data.ToJson());
                                                                    // Each datagram is sent twice, because UDP broadcast
                                                                    // gives no delivery guarantee.
                                                                    broadcaster.Send(bytes, bytes.Length, broadcastEndpoint);
                                                                    broadcaster.Send(bytes, bytes.Length, broadcastEndpoint);
                                                                }
                                                       }
                                                       catch{}
                                                       finally
                                                       {
                                                            Monitor.Exit(advertiseLock);
                                                            broadcasters.ForEach(broadcaster => broadcaster.Close());
                                                       }
                                                       Thread.Sleep(BroadcastIntervals[interval]);
                                                       // Steps through BroadcastIntervals and then stays on
                                                       // the last entry: index 0→1→2→3, and at 3 the
                                                       // increment gives 4, which is clamped back to 3, so
                                                       // sleeps run 2000, 4000, 8000, 15000, 15000...
                                                       interval = ++interval >= BroadcastIntervals.Length
                                                                      ? BroadcastIntervals.Length - 1
                                                                      : interval;
                                                   }
                                               };
            advertiseBroadcaster.RunWorkerAsync();
        }

        /// <summary>
        /// Cancels the advertiser, then broadcasts a single goodbye (IsOnline false) from each
        /// local endpoint so listeners can drop this device without waiting for the timeout.
        /// </summary>
        public void StopBroadcasting()
        {
            if (!advertising)
            {
                return;
            }
            advertising = false;
            advertiseBroadcaster.CancelAsync();
            try
            {
                // These sockets are separate from the worker's sockets, so the goodbye can be sent
                // while the cancelled worker is still sleeping.
                var broadcasters = CoreLocalDevice.Instance.EndPoints.Select(e => new UdpClient(new IPEndPoint(e.EndPoint.Address, 0)
                                                                                                    ) {EnableBroadcast = true}
                                                                            ).ToList();
                var data = new PresenceMessage(CoreDevice.Empty,false,PresenceStatus.RECEIVE);
                var bytes = Encoding.UTF8.GetBytes(data.ToJson());
                foreach (var broadcaster in broadcasters)
                {
                    broadcaster.Send(bytes, bytes.Length, broadcastEndpoint);
                    broadcaster.Send(bytes, bytes.Length, broadcastEndpoint);
                    broadcaster.Close();
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "StopBroadcast: Caught unexpected exception.");
            }
        }

        public void StartSearch()
        {
            if (searching)
            {
                return;
            }
            searching = true;
            InitializeSearcher();
        }

        /// <summary>
        /// Same loop, back-off and per-round sockets as the advertiser, but each probe is a SEND
        /// presence marked IsBack; advertising listeners answer that flag.
        /// </summary>
        private void InitializeSearcher()
        {
            searchBroadcaster = new BackgroundWorker
            {
                WorkerSupportsCancellation = true
            };
            searchBroadcaster.DoWork += (sender, args) =>
            {
                var worker = sender as BackgroundWorker;
                if (worker == null)
                {
                    return;
                }
                var interval = 0;
                while (!worker.CancellationPending)
                {
                    var broadcasters =
                      CoreLocalDevice.Instance.EndPoints.Select(e => new UdpClient(new IPEndPoint(e.EndPoint.Address, 0))
                                                                         { EnableBroadcast = true ,MulticastLoopback=false}
                      ).ToList();
                    try
                    {
                        Monitor.Enter(searchLock);
                        foreach (var broadcaster in broadcasters)
                        {
                            var data =
                                new PresenceMessage(CoreDevice.Empty, true,
                                                    PresenceStatus.SEND)
                                {
                                    IsBack = true
                                };
                            var bytes = Encoding.UTF8.GetBytes(data.ToJson());
                            broadcaster.Send(bytes, bytes.Length, broadcastEndpoint);
                            broadcaster.Send(bytes, bytes.Length, broadcastEndpoint);
                        }
                    }
                    catch { }
                    finally
                    {
                        Monitor.Exit(searchLock);
                        broadcasters.ForEach(broadcaster => broadcaster.Close());
                    }
                    Thread.Sleep(BroadcastIntervals[interval]);
                    interval = ++interval >= BroadcastIntervals.Length
                                    ? BroadcastIntervals.Length - 1
                                    : interval;
                }
            };
            searchBroadcaster.RunWorkerAsync();
        }

        /// <summary>
        /// Only cancels the loop; no message is sent, and known peers stay in the table until the
        /// cleaner or a Reset removes them.
        /// </summary>
        public void StopSearching()
        {
            if (!searching)
            {
                return;
            }
            searching = false;
            searchBroadcaster.CancelAsync();
        }

        /// <summary>
        /// Starts one worker that receives every datagram on the discovery port, answers probes
        /// while advertising, and feeds peer status while searching.
        /// </summary>
        public void StartListen()
        {
            if (listening)
            {
                return;
            }
            listening = true;
            listenerWorker = new BackgroundWorker
            {
                WorkerSupportsCancellation = true
            };
            listenerWorker.DoWork += (sender, args) =>
            {
                var worker = sender as BackgroundWorker;
                if (worker == null)
                {
                    return;
                }
                // ExclusiveAddressUse false allows other sockets to share the port, for example
                // another process listening for the same broadcasts.
                var listener = new UdpClient
                                   {
                                       ExclusiveAddressUse = false,
                                       MulticastLoopback = false,
                                   };
                listenerClient = listener;
                // Binding to IPAddress.Any accepts broadcasts arriving on every interface.
                listener.Client.Bind(new IPEndPoint(IPAddress.Any, UdpBroadcastPort));
                IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                // Receive blocks; StopListening closes the socket, which ends it.
                while (!worker.CancellationPending)
                {
                    try
                    {
                        var data = listener.Receive(ref remoteEndPoint);
                        // Drops datagrams whose source is one of this machine's own addresses, so
                        // the device never hears its own broadcasts or lists itself as a peer.
                        if (CoreLocalDevice.Instance.EndPoints.Any(endpoint => endpoint.EndPoint.Address.Equals(remoteEndPoint.Address)))
                        {
                            continue;
                        }
                        // Replies and the device record use the peer's listening port instead of
                        // the ephemeral port it sent from.
                        remoteEndPoint.Port = UdpBroadcastPort;
                        Message msg = Message.FromJson(Encoding.UTF8.GetString(data));
                        // Either field marks a presence packet; all other message types are read
                        // and then ignored.
                        if (msg.PacketType == "presence" || msg.MessageType == "user_presence")
                        {
                            var presenceMessage = PresenceMessage.CreateFromMessageBase(msg);
                            if (presenceMessage == null)
                            {
                                continue;
                            }
                            // Only probes (IsBack) get a reply, sent unicast as a RECEIVE presence
                            // to the prober's discovery port.
                            if (advertising && presenceMessage.IsBack)
                            {
                                msg = new PresenceMessage(CoreDevice.FromMessage(presenceMessage,remoteEndPoint),
                                                          true,
                                                          PresenceStatus.RECEIVE);
                                data = Encoding.UTF8.GetBytes(msg.ToJson());
                                listener.Send(data, data.Length, remoteEndPoint);
                            }
                            // Peers are recorded only while searching; without it, announcements
                            // are received but discarded.
                            if (searching)
                            {
                                var device = CoreDevice.FromMessage(presenceMessage, remoteEndPoint);
                                // An online announcement from a phone is skipped, but an offline
                                // one is still applied below.
                                if (presenceMessage.IsOnline)
                                {
                                    // Skip Phone device when discovery
                                    if (device.IsPhone)
                                    {
                                        continue;
                                    }
                                    // Only RECEIVE presences or ones with the enum's default value
                                    // add or refresh a peer, so SEND probes from other searchers
                                    // do not register them.
                                    if (presenceMessage.Status == PresenceStatus.RECEIVE || presenceMessage.Status == default(PresenceStatus))
                                    {
                                        HandleStatusChanged(device,
                                                            presenceMessage.IsOnline ? CoreDeviceStatus.Online : CoreDeviceStatus.Offline);
                                    }
                                }
                                else
                                {
                                    // An offline presence removes the peer at once, whatever its
                                    // status field holds.
                                    HandleStatusChanged(device,
                                                        CoreDeviceStatus.Offline);
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(exception, "AdvertiseListener: Caught unexpected exception.");
                    }
                }
                // Reached after cancellation; if StopListening already closed the socket, the
                // Receive that was blocked throws, the error is logged, and the loop then sees
                // CancellationPending and exits.
                listener.Close();
            };
            listenerWorker.RunWorkerAsync();
        }

        /// <summary>
        /// CancelAsync is called before closing the socket, so the exception raised by the blocked
        /// Receive is followed by a loop exit rather than another Receive.
        /// </summary>
        public void StopListening()
        {
            if (!listening)
            {
                return;
            }
            listening = false;
            listenerWorker.CancelAsync();
            if (listenerClient != null)
            {
                listenerClient.Close();
            }
        }

        /// <summary>
        /// Restarts only the loops that are active, so their back-off starts again at 2000 ms, and
        /// then forgets every peer so that they are found afresh.
        /// </summary>
        public void Reset()
        {
            if(advertising)
            {
                advertiseBroadcaster.CancelAsync();
                InitializeBroadcaster();
            }
            if(searching)
            {
                searchBroadcaster.CancelAsync();
                InitializeSearcher();
            }
            ForceOfflinePeersAfterReset();
        }

        private void ForceOfflinePeersAfterReset()
        {
            // The same lock as the cleaner and the listener, which change peers on their threads.
            Monitor.Enter(cleanerLock);
            try
            {
                foreach (KeyValuePair<string, CoreDevice> kv in peers)
                {
                    CoreDevice device = kv.Value;
                    // Offline events go only to peers whose own Status reads Online; every entry
                    // is cleared either way.
                    if (device.Status == CoreDeviceStatus.Online)
                    {
                        FireStatusChanged(device, CoreDeviceStatus.Offline);
                    }
                }
                peers.Clear();
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "ForceOfflinePeersAfterReset: Caught unexpected exception.");
            }
            Monitor.Exit(cleanerLock);
        }

        /// <summary>
        /// The null check on the event means status changes with no subscribers are simply dropped.
        /// </summary>
        private void FireStatusChanged(CoreDevice device, CoreDeviceStatus status)
        {
            if (device != null && DeviceStatusChanged != null)
            {
                DeviceStatusChanged(device, status);
            }
        }
    }
}
