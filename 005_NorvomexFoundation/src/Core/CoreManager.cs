/*
 * Runs the peer-to-peer sharing core as one shared instance. It starts a background service,
 * listens for incoming TCP connections on an unsecure port and a secure port, and opens outgoing
 * connections to a target device. Public Begin/End pairs run private bodies such as Connect, Send
 * and Cancel on delegate worker threads, and those bodies move a CoreContext through its statuses
 * while sending protocol messages over the context's channels. Incoming traffic goes to
 * MessageProcessor, which reports back through Messenger tokens; the handlers registered here turn
 * those tokens into public events. Close takes this down: messenger registrations, both listener
 * loops, then the helper services.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using Norvomex.Foundation.Channels;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.IO;
using Norvomex.Foundation.Metrics;
using Norvomex.Foundation.Network;
using Norvomex.Foundation.PlusFeatures;
using Norvomex.Foundation.Security;
using Norvomex.Foundation.Servlets;
using Norvomex.Foundation.TrustDevices;
using Norvomex.Foundation.Channels.SecureProtocol;
using Norvomex.Foundation.Channels.UnsecureProtocol;
using Norvomex.Foundation.Helper.Wlan;

#endregion Using Directives

namespace Norvomex.Foundation.Core
{
    /// <summary>
    /// Holds the listener threads, the delegates behind the asynchronous API and the event surface
    /// for the UI. Instance is its only constructor path, and the constructor starts both listeners
    /// at once, so the ports are bound as soon as the instance is first read.
    /// </summary>
    public class CoreManager : Interface.ISharable, Interface.IServiceStatus
    {
        /// <summary>
        /// Port both the incoming command listener binds to on every interface and outgoing
        /// unsecure connections dial on the target device.
        /// </summary>
        public const int UnsecurePort = 55283;
        /// <summary>
        /// Port for the secure handshake. The secure listener binds it, and ConnectSecureSocket
        /// dials it on the target before any command channel exists.
        /// </summary>
        public const int SecurePort = 25999;

        /// <summary>
        /// Created lazily by the Instance getter on first read and never replaced afterwards.
        /// </summary>
        private static CoreManager instance;

        /// <summary>
        /// Runs the accept loop for UnsecurePort. Close stops it through CancelAsync together with
        /// a Set on unsecureSignal.
        /// </summary>
        private BackgroundWorker unsecureWorker;
        /// <summary>
        /// Auto-reset gate that keeps at most one accept pending: the loop waits on it after
        /// posting an accept, and the accept callback sets it to let the next accept be posted.
        /// </summary>
        private AutoResetEvent unsecureSignal;

        /// <summary>
        /// Runs the accept loop for SecurePort, in the same pattern as unsecureWorker.
        /// </summary>
        private BackgroundWorker secureWorker;
        /// <summary>
        /// Same gate as unsecureSignal, used for the secure listener.
        /// </summary>
        private AutoResetEvent secureSignal;

        /// <summary>
        /// Bound once in InitializeSynchronizedMethods. BeginInvoke and EndInvoke on these fields
        /// run the private bodies on a worker thread and carry their exceptions back to the End
        /// calls.
        /// </summary>
        private Action<CoreContext> connect;
        private Action<CoreContext, string> secureChallenge;
        private Func<CoreContext, string, bool> secureResponse;
        private Action<CoreContext> secureCancel;
        private Action<CoreContext> disconnect;
        private Action<CoreContext> accept;
        private Action<CoreContext> reject;
        private Action<CoreContext> allowremoteview;
        private Action<CoreContext> rejectremoteview;
        private Action<CoreContext, IEnumerable<CoreItemInfo>> send;
        private Action<CoreContext, IEnumerable<CoreItemInfo>> cancel;

        /// <summary>
        /// Name of a wireless network to rejoin later. ReconnectBackupWirless reads it and clears
        /// it after the attempt, and it stays empty when nothing is pending.
        /// </summary>
        public string BackupConnectedWrirlessSSID = string.Empty;

        /// <summary>
        /// Order matters here. RegisterMessages runs before the listeners start, so a port-occupied
        /// report sent through Messenger by the secure listener already has a handler. The
        /// delegates are bound before anything can call a Begin method.
        /// </summary>
        private CoreManager()
        {
            this.Injection();
            this.InitService();
            this.RegisterMessages();
            this.InitializeSynchronizedMethods();
            this.InitializeUnsecureListener();
            this.InitializeSecureListener();
        }

        #region ISharable Methods

        /// <summary>
        /// The true argument makes SimpleIoc create the IOBufferManager at registration time rather
        /// than on first resolve.
        /// </summary>
        private void Injection()
        {
            SimpleIoc.Default.Register<IOBufferManager>(true);
        }

        /// <summary>
        /// Starts the service off the calling thread, so the constructor returns at once. The
        /// result goes into HostedNetworkHelper.IsHostedNetworkAvailable before
        /// ServiceStartedCompleted is raised, and both happen on the pool thread.
        /// </summary>
        private void InitService()
        {
            ThreadPool.QueueUserWorkItem((object status) =>
            {
                bool bResult = TriggerStartHelper.StartService();

                HostedNetworkHelper.IsHostedNetworkAvailable = bResult;
                Logger.Trace("Main: Service start triggered bResult = {0}", bResult.ToString());
                
                this.OnServiceStartedCompleted(bResult);
            });
        }

        /// <summary>
        /// Wraps each private body in a typed delegate so the public Begin methods can call
        /// BeginInvoke on it.
        /// </summary>
        private void InitializeSynchronizedMethods()
        {
            this.connect = new Action<CoreContext>(this.Connect);
            this.secureChallenge = new Action<CoreContext, string>(this.SecureChallenge);
            this.secureResponse = new Func<CoreContext, string, bool>(this.SecureResponse);
            this.secureCancel = new Action<CoreContext>(this.SecureCancel);
            this.disconnect = new Action<CoreContext>(this.Disconnect);
            this.accept = new Action<CoreContext>(this.Accept);
            this.reject = new Action<CoreContext>(this.Reject);
            this.allowremoteview = new Action<CoreContext>(this.AllowRemoteView);
            this.rejectremoteview = new Action<CoreContext>(this.RejectRemoteView);
            this.send = new Action<CoreContext, IEnumerable<CoreItemInfo>>(this.Send);
            this.cancel = new Action<CoreContext, IEnumerable<CoreItemInfo>>(this.Cancel);
        }

        #endregion

        #region Listener

        /// <summary>
        /// Runs until cancelled. It posts one asynchronous accept, then blocks on unsecureSignal
        /// until HandleIncomingUnsecureRequest or Close sets it, and checks CancellationPending
        /// after every wake-up.
        /// </summary>
        private void InitializeUnsecureListener()
        {
            this.unsecureSignal = new AutoResetEvent(false);

            this.unsecureWorker = new BackgroundWorker() { WorkerSupportsCancellation = true };
            this.unsecureWorker.DoWork += new DoWorkEventHandler(delegate(object sender, DoWorkEventArgs args)
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                if (worker == null)
                    return;

                // Binds all local interfaces, so peers on any adapter, including a hosted network,
                // can reach the command port.
                TcpListener listener = new TcpListener(IPAddress.Any, CoreManager.UnsecurePort);

                try
                {
                    // If the port cannot be bound, the worker reports the port number directly to
                    // OnTCPListenerPortOccupiedReported and exits without entering the loop.
                    listener.Start();
                }
                catch (Exception)
                {
                    OnTCPListenerPortOccupiedReported(CoreManager.UnsecurePort);

                    return;
                }

                while (!worker.CancellationPending)
                {
                    // The listener itself is passed as state so the callback can call
                    // EndAcceptTcpClient on it.
                    listener.BeginAcceptTcpClient(new AsyncCallback(this.HandleIncomingUnsecureRequest), listener);

                    // Without this wait the loop would post accepts without bound. Close sets the
                    // signal after CancelAsync so the loop wakes up, sees the cancel and stops the
                    // listener.
                    this.unsecureSignal.WaitOne();
                }

                // Stopping the listener makes the accept still pending complete in the callback
                // through the ObjectDisposedException branch.
                listener.Stop();
            });

            this.unsecureWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Same loop as the unsecure listener, but it accepts connections for the secure handshake
        /// and hands them to HandleIncomingSecureRequest.
        /// </summary>
        private void InitializeSecureListener()
        {
            this.secureSignal = new AutoResetEvent(false);

            this.secureWorker = new BackgroundWorker() { WorkerSupportsCancellation = true };
            this.secureWorker.DoWork += new DoWorkEventHandler(delegate(object sender, DoWorkEventArgs args)
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                if (worker == null)
                    return;

                TcpListener listener = new TcpListener(IPAddress.Any, CoreManager.SecurePort);

                try
                {
                    listener.Start();
                }
                catch (Exception)
                {
                    // Unlike the unsecure listener, this one reports the busy port through the
                    // Messenger token. It still reaches OnTCPListenerPortOccupiedReported, because
                    // RegisterMessages has already subscribed that handler.
                    Messenger.Default.Send<int>(CoreManager.SecurePort, "TCPListenerPortOccupiedToken");
                    return;
                }

                while (!worker.CancellationPending)
                {
                    listener.BeginAcceptTcpClient(new AsyncCallback(this.HandleIncomingSecureRequest), listener);

                    this.secureSignal.WaitOne();
                }

                listener.Stop();
            });

            this.secureWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Completes one accept and wraps the socket in a CommandChannel whose messages go to
        /// MessageProcessor.MessageProcessing. The channel is not stored here, so from this point
        /// any context for the peer comes from MessageProcessor.
        /// </summary>
        private void HandleIncomingUnsecureRequest(IAsyncResult ar)
        {
            TcpListener listener = (TcpListener)ar.AsyncState;

            TcpClient client;
            try
            {
                client = listener.EndAcceptTcpClient(ar);

                // Set right after the accept completes, before the channel is built, so the
                // listener loop can post the next accept while this connection is set up.
                this.unsecureSignal.Set();
            }
            catch (SocketException ex)
            {
                Logger.Error(ex, "HandleIncomingUnsecureRequest: Caught unexpected exception.");

                // A socket error on one accept must still release the loop, or the listener would
                // block for good on the signal.
                this.unsecureSignal.Set();

                return;
            }
            catch (ObjectDisposedException)
            {
                // Returns without setting the signal. This is the shutdown path, where the loop
                // has already been woken by Close.
                return;
            }

            Logger.Trace("HandleIncomingUnsecureRequest: New command channel accepted from: {0}", client.Client.RemoteEndPoint);

            CommandChannel channel = new CommandChannel(client);

            channel.MessageReceived += new EventHandler<MessageReceivedEventArgs>(MessageProcessor.MessageProcessing);
        }

        /// <summary>
        /// Secure counterpart of HandleIncomingUnsecureRequest. It builds a SecureChannel and
        /// routes its messages to MessageProcessor.SecureMessageProcessing.
        /// </summary>
        private void HandleIncomingSecureRequest(IAsyncResult ar)
        {
            TcpListener listener = (TcpListener)ar.AsyncState;

            TcpClient client;
            try
            {
                client = listener.EndAcceptTcpClient(ar);

                this.secureSignal.Set();
            }
            catch (SocketException ex)
            {
                Logger.Error(ex, "HandleIncomingSecureRequest: Caught unexpected exception.");

                this.secureSignal.Set();

                return;
            }
            catch (ObjectDisposedException)
            {
                return;
            }

            Logger.Trace("HandleIncomingSecureRequest: New secure channel accepted from: {0}", client.Client.RemoteEndPoint);

            SecureChannel channel = new SecureChannel(client);

            channel.MessageReceived += new EventHandler<SecureMessageReceivedEventArgs>(MessageProcessor.SecureMessageProcessing);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Builds the instance on first read. That first read also starts the service, the
        /// messenger subscriptions and both listeners.
        /// </summary>
        public static CoreManager Instance
        {
            get { return instance ?? (instance = new CoreManager()); }
        }

        /// <summary>
        /// Set together with PortOccupied by OnTCPListenerPortOccupiedReported and never reset.
        /// They hold the most recent port that failed to bind.
        /// </summary>
        public bool IsPortOccupied { get; private set; }
        public int PortOccupied {get;private set;}

        #endregion

        #region Events

        /// <summary>
        /// The events below are raised from the Messenger handlers further down, on whatever thread
        /// sent the message, and never on a UI thread by design of this class.
        /// </summary>
        public event Action<CoreContext> RemoteViewRequested;

        public event Action<CoreContext> RemoteViewPhoneCanceled;
        public event Action<CoreContext> PeerRequested;
        public event Action<CoreContext> PeerResponsed;
        public event Action<CoreContext> PeerSecureRequested;
        public event Action<CoreContext> PeerSecureCanceled;
        public event Action<CoreContext> PeerSecureChallenged;
        public event Action<CoreItemInfo, long> ItemBytesTransferredChanged;
        public event Action<CoreItemInfo, CoreItemStatus> ItemStatusChanged;
        public event Action<CoreItemInfo, long> ItemTransferRateChanged;
        public event Action<bool> BrowseImagesRequested;
        public event Action<CoreContext, CoreFileInfo> BrowseImagesIndexChanged;

        /// <summary>
        /// Raised for at most one port report. OnTCPListenerPortOccupiedReported removes all
        /// subscribers after raising it, so later reports only update IsPortOccupied and
        /// PortOccupied.
        /// </summary>
        public event Action<int> TCPListenerPortOccupiedReported;

        /// <summary>
        /// Raised once, from the pool thread in InitService, with the result of
        /// TriggerStartHelper.StartService.
        /// </summary>
        public event Action<bool> ServiceStartedCompleted;

        #endregion

        #region Synchronized Methods

        /// <summary>
        /// Runs Connect on a worker thread. EndConnect must get this same IAsyncResult, and it
        /// returns once the socket attempts and first messages are done.
        /// </summary>
        public IAsyncResult BeginConnect(CoreContext context, AsyncCallback callback, object state)
        {
            return this.connect.BeginInvoke(context, callback, state);
        }

        /// <summary>
        /// Runs on the caller's thread. If a command channel already exists, a disconnect is
        /// started without waiting for it. The context is then marked Canceled at once, which the
        /// retry loop in ConnectSocket checks before each attempt.
        /// </summary>
        public void CancelConnect(CoreContext context)
        {
            if (context == null)
                return;

            if (context.CommandChannel != null)
                BeginDisconnect(context, null, null);

            this.CancelConnectAsync(context);
        }

        public void EndConnect(IAsyncResult asyncResult)
        {
            this.connect.EndInvoke(asyncResult);
        }

        /// <summary>
        /// The string is the passphrase the user typed. SecureChallenge stores it in the context's
        /// SecurityInfo, and the End call rethrows its argument and stage checks.
        /// </summary>
        public IAsyncResult BeginSecureChallenge(CoreContext context, string unsecure, AsyncCallback callback, object state)
        {
            return this.secureChallenge.BeginInvoke(context, unsecure, callback, state);
        }

        public void EndSecureChallenge(IAsyncResult asyncResult)
        {
            this.secureChallenge.EndInvoke(asyncResult);
        }

        /// <summary>
        /// EndSecureResponse returns false when building or sending the response threw. It throws
        /// only for the null context and missing SecurityInfo checks that run before the try block.
        /// </summary>
        public IAsyncResult BeginSecureResponse(CoreContext context, string unsecure, AsyncCallback callback, object state)
        {
            return this.secureResponse.BeginInvoke(context, unsecure, callback, state);
        }

        public bool EndSecureResponse(IAsyncResult asyncResult)
        {
            return this.secureResponse.EndInvoke(asyncResult);
        }

        public IAsyncResult BeginSecureCancel(CoreContext context, AsyncCallback callback, object state)
        {
            return this.secureCancel.BeginInvoke(context, callback, state);
        }

        public void EndSecureCancel(IAsyncResult asyncResult)
        {
            this.secureCancel.EndInvoke(asyncResult);
        }

        public IAsyncResult BeginDisconnect(CoreContext context, AsyncCallback callback, object state)
        {
            return this.disconnect.BeginInvoke(context, callback, state);
        }

        public void EndDisconnect(IAsyncResult asyncResult)
        {
            this.disconnect.EndInvoke(asyncResult);
        }

        public IAsyncResult BeginAccept(CoreContext context, AsyncCallback callback, object state)
        {
            return this.accept.BeginInvoke(context, callback, state);
        }

        public void EndAccept(IAsyncResult asyncResult)
        {
            this.accept.EndInvoke(asyncResult);
        }

        public IAsyncResult BeginReject(CoreContext context, AsyncCallback callback, object state)
        {
            return this.reject.BeginInvoke(context, callback, state);
        }

        public void EndReject(IAsyncResult asyncResult)
        {
            this.reject.EndInvoke(asyncResult);
        }

        public IAsyncResult BeginAllowRemoteView(CoreContext context, AsyncCallback callback, object state)
        {
            return this.allowremoteview.BeginInvoke(context, callback, state);
        }

        public void EndAllowRemoteView(IAsyncResult asyncResult)
        {
            this.allowremoteview.EndInvoke(asyncResult);
        }

        public IAsyncResult BeginRejectRemoteView(CoreContext context, AsyncCallback callback, object state)
        {
            return this.rejectremoteview.BeginInvoke(context, callback, state);
        }

        public void EndRejectRemoteView(IAsyncResult asyncResult)
        {
            this.rejectremoteview.EndInvoke(asyncResult);
        }

        public IAsyncResult BeginSend(CoreContext context, IEnumerable<CoreItemInfo> items, AsyncCallback callback, object state)
        {
            return this.send.BeginInvoke(context, items, callback, state);
        }

        public void EndSend(IAsyncResult asyncResult)
        {
            this.send.EndInvoke(asyncResult);
        }

        /// <summary>
        /// Wraps the single item in a one-element list so single and range cancels share the same
        /// delegate and the same EndCancel.
        /// </summary>
        public IAsyncResult BeginCancel(CoreContext context, CoreItemInfo item, AsyncCallback callback, object state)
        {
            return this.cancel.BeginInvoke(context, new List<CoreItemInfo>() { item }, callback, state);
        }

        public IAsyncResult BeginCancelRange(CoreContext context, IEnumerable<CoreItemInfo> items, AsyncCallback callback, object state)
        {
            return this.cancel.BeginInvoke(context, items, callback, state);
        }

        public void EndCancel(IAsyncResult asyncResult)
        {
            this.cancel.EndInvoke(asyncResult);
        }

        #endregion

        /// <summary>
        /// Order of shutdown: network state first, then the Messenger subscriptions, so no handlers
        /// run while the listeners are stopping. Each listener is cancelled and then woken through
        /// its signal so it can leave its wait and stop.
        /// </summary>
        public void Close()
        {
            // Stop the HostedNetwork here; without the hotspot service this only logs.
            NetworkManager.Instance.StopHostedNetwork();

            //	Recover the origional networking
            NetworkManager.Instance.RecoverPreviousConnectedNetwork();

            this.UnregisterMessages();
            this.unsecureWorker.CancelAsync();
            this.unsecureSignal.Set();
            this.secureWorker.CancelAsync();
            this.secureSignal.Set();

            HostedNetworkHelper.Close();

            TriggerStartHelper.StopService();
            Logger.Trace("Main: Service stop triggered");
        }

        public void StopPlayto()
        {
            PlayToHandler.StopPlayto();
        }

        /// <summary>
        /// Rejoins the remembered network only if the wireless adapter still has a profile for it.
        /// The remembered name is cleared whether or not a profile was found, but an exception
        /// before that line is logged and leaves the name in place for a later call.
        /// </summary>
        public void ReconnectBackupWirless()
        {
            try
            {
                if (!string.IsNullOrEmpty(BackupConnectedWrirlessSSID))
                {
                    if (!string.IsNullOrEmpty(CoreLocalDevice.Instance.WirelessAdapter.GetProfileXml(BackupConnectedWrirlessSSID)))
                    {
                        CoreLocalDevice.Instance.WirelessAdapter.Connect(WlanConnectionMode.Profile, Dot11BssType.Infrastructure, BackupConnectedWrirlessSSID);
                        Logger.Trace("reconnect backup wireless BackupConnectedWrirlessSSID = " + Instance.BackupConnectedWrirlessSSID);
                    }

                    BackupConnectedWrirlessSSID = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Looks up the trust-device record stored for the device type. Returns a new CoreDevice
        /// carrying only Id, Name and Avatar, or null when no record exists.
        /// </summary>
        public CoreDevice GetTrustDeviceByType(CoreDeviceType type)
        {
            var device = TrustDevicesDatabase.Default.GetRecord(TrustDeviceRecord.GetStoreDeviceType(type));
            if (device != null)
            {
                return new CoreDevice { ID = device.Id, Name = device.Name, Avatar = device.Avatar };
            }

            return null;
        }

        /// <summary>
        /// Only builds a fresh context bound to the device and opens no connection. A null device
        /// gives a null context, which the bodies below treat as a no-op or an error.
        /// </summary>
        public CoreContext Initialize(CoreDevice device)
        {
            if (device == null)
                return null;

            CoreContext context = new CoreContext() { TargetDevice = device };

            return context;
        }

        #region Body

        /// <summary>
        /// Records the configured secure mode in metrics before the null check, so even a call with
        /// a null context counts. The target device's IsSecured flag, not the global configuration,
        /// picks which path runs.
        /// </summary>
        private void Connect(CoreContext context)
        {
            Metrics.MetricsCollection.GetMetricsInstance().SecureModeSetting("Connect", ConfigurationManager.CurrentConfiguration.IsSecured ? "Secure" : "Easy");

            if (context == null)
                return;

            context.IsConnectionInitiator = true;
            context.IsSecured = context.TargetDevice.IsSecured;

            if (context.IsSecured)
                this.ConnectSecure(context);
            else
                this.ConnectUnsecure(context);
        }

        /// <summary>
        /// Secure path: open a socket to SecurePort, attach a SecureChannel, register it with
        /// MessageProcessor, and send the prepare message. The rest of the handshake is driven by
        /// incoming messages, ending in OnPeerSecureVerified.
        /// </summary>
        private void ConnectSecure(CoreContext context)
        {
            TcpClient client = this.ConnectSecureSocket(context);

            if (client == null || !client.Connected)
            {
                if (client != null)
                    client.Close();

                Logger.Error("Connect: Unable to connect to {0}:{1}", context.TargetDevice.CurrentEndPoint.EndPoint.Address, CoreManager.SecurePort);

                // A user cancel during the attempts keeps the Canceled status and sends no failure
                // metric.
                if (context.Status == CoreContextStatus.Canceled)
                    return;

                context.Status = CoreContextStatus.Failed;
                MetricsHandler.SendMetrics("ConnectFailureToken", this, "Secure_ConnectFailure");
                return;
            }

            Logger.Trace("Connect: Secure socket was established.");

            // Covers a cancel that lands between a successful connect and this point, so a
            // cancelled context never gets a channel.
            if (context.Status == CoreContextStatus.Canceled)
            {
                if (client.Connected)
                    client.Close();

                return;
            }

            SecureChannel channel = new SecureChannel(client);
            context.SecureChannel = channel;
            MessageProcessor.RegisterSecure(context);

            // CancelConnectAsync checks for this status to decide whether the peer must be told
            // about a cancel.
            context.Status = CoreContextStatus.SecuredConnected;

            this.SecureHello(context);
        }

        /// <summary>
        /// Opens the command channel and announces presence. Both the first connect and the
        /// recovery and post-handshake paths come here, and those paths do not set
        /// IsConnectionInitiator again.
        /// </summary>
        private void ConnectUnsecure(CoreContext context)
        {
            // Skips connecting when the target is this machine itself.
            if (CoreLocalDevice.Instance.ID == context.TargetDevice.ID)
            {
                return;
            }

            TcpClient client = this.ConnectUnsecureSocket(context);

            if (client == null || !client.Connected)
            {
                if (client != null)
                    client.Close();

                Logger.Error("Connect: Unable to connect to {0}:{1}", context.TargetDevice.CurrentEndPoint.EndPoint.Address, CoreManager.UnsecurePort);

                if (context.Status == CoreContextStatus.Canceled)
                    return;

                // LosingConnection marks a recovery attempt. Its failure ends as Disconnected with
                // no failure metric, while a first attempt that fails ends as Failed.
                // ConnectUnsecureSocket leaves LosingConnection in place so this difference
                // survives.
                if (context.Status == CoreContextStatus.LosingConnection)
                {
                    context.Status = CoreContextStatus.Disconnected;
                }
                else
                {
                    context.Status = CoreContextStatus.Failed;
                    MetricsHandler.SendMetrics("ConnectFailureToken", this, "Unsecure_ConnectFailure");
                }

                return;
            }

            Logger.Trace("Connect: Socket was established.");

            if (context.Status == CoreContextStatus.Canceled)
            {
                if (client.Connected)
                    client.Close();

                return;
            }

            CommandChannel channel = new CommandChannel(client);

            context.CommandChannel = channel;
            MessageProcessor.RegisterUnsecure(context);

            // The presence message carries the local address of this very socket, so the peer
            // learns which of this machine's addresses reaches it.
            PresenceMessage message = new PresenceMessage(context.TargetDevice, true, PresenceStatus.SEND);
            message.IPs = channel.LocalIPEndPoint.Address.ToString();

            context.CommandChannel.SendAsync(message, null);

            // Metrics only. A PC whose IsPCLAN is unknown counts as same-network, and phones are
            // split by whether they were reached through a QR code.
            if (!context.TargetDevice.IsPhone)
            {
                if (context.TargetDevice.IsPCLAN.HasValue)
                {
                    if (!context.TargetDevice.IsPCLAN.Value)
                        Metrics.MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPC_Hotspot");
                    else
                        Metrics.MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPC_SameNetwork");
                }
                else
                    Metrics.MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPC_SameNetwork");
            }
            else
            {
                if (context.TargetDevice.ConnectedFromQRCode)
                    Metrics.MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPhone_QRAllHotspot");
                else
                    Metrics.MetricsCollection.GetMetricsInstance().BtnClick("UF_ConnectedPhone_AllHotspot");
            }
        }

        /// <summary>
        /// Leaves LosingConnection in place so a failed recovery can be told apart from a first
        /// connect. Any other status becomes SecureConnecting.
        /// </summary>
        private TcpClient ConnectSecureSocket(CoreContext context)
        {
            if (context.Status != CoreContextStatus.LosingConnection)
                context.Status = CoreContextStatus.SecureConnecting;

            return this.ConnectSocket(context, CoreManager.SecurePort);
        }

        private TcpClient ConnectUnsecureSocket(CoreContext context)
        {
            if (context.Status != CoreContextStatus.LosingConnection)
                context.Status = CoreContextStatus.Connecting;

            return this.ConnectSocket(context, CoreManager.UnsecurePort);
        }

        /// <summary>
        /// Makes up to three attempts, each bounded by a 5000 ms wait. A wait that finishes counts
        /// as done and the client is returned, so callers must still check Connected. For example,
        /// a timeout (count 1), then NetworkUnreachable (sleep 5000 ms and 100 ms, count 2), then a
        /// connect returns the client. Three timeouts take about 15 s and return null. IsConnected
        /// breaks at once without counting. A Canceled or Failed status ends the loop before the
        /// next attempt.
        /// </summary>
        private TcpClient ConnectSocket(CoreContext context, int port)
        {
            int iIndex = 0;
            TcpClient tcpClient = null;
            bool bconnected = false;

            while (iIndex < 3)
            {
                if (context.Status == CoreContextStatus.Canceled || context.Status == CoreContextStatus.Failed)
                {
                    break;
                }
                IAsyncResult asyncResult = null;
                try
                {
                    tcpClient = new TcpClient();
                    asyncResult = tcpClient.BeginConnect(context.TargetDevice.CurrentEndPoint.EndPoint.Address, port, null, null);

                    // WaitOne returns true when the connect finishes, whether it succeeded or
                    // failed. The outcome is only seen through client.Connected in the callers.
                    if (asyncResult.AsyncWaitHandle.WaitOne(5000))
                    {
                        Logger.Info("ConnectSocket: Connected!");
                        break;
                    }
                    else
                    {
                        Logger.Warn("ConnectSocket: Timed out...");

                        tcpClient.Close();
                        tcpClient = null;
                        ++iIndex;
                    }
                }
                catch (SocketException ex)
                {
                    Logger.Warn("Connect: Caught SocketException: SocketErrorCode: {0}", ex.SocketErrorCode);

                    switch (ex.SocketErrorCode)
                    {
                        case SocketError.NetworkUnreachable:
                            // An unreachable network gets a longer 5000 ms pause, on top of the
                            // 100 ms below, before the next attempt.
                            Thread.Sleep(5000);
                            ++iIndex;
                            break;
                        case SocketError.IsConnected:
                            bconnected = true;
                            break;
                        default:
                            ++iIndex;
                            break;
                    }

                    if (bconnected)
                        break;

                    Thread.Sleep(100);
                }
                finally
                {
                    // Closes the wait handle of each attempt, including failed ones, so one handle
                    // is released per attempt.
                    if (asyncResult != null)
                        asyncResult.AsyncWaitHandle.Close();
                }
            }

            return tcpClient;
        }

        /// <summary>
        /// Marks the context Canceled synchronously. Only a context that had already reached
        /// SecuredConnected sends a UserCanceled message on the secure channel and is removed from
        /// the secure processor. Earlier stages rely on the status check in the connect loop.
        /// </summary>
        private void CancelConnectAsync(CoreContext context)
        {
            CoreContextStatus statusLastStatus = context.Status;
            context.Status = CoreContextStatus.Canceled;

            if (statusLastStatus == CoreContextStatus.SecuredConnected)
            {
                SecureExceptionMessage message = new SecureExceptionMessage(CoreLocalDevice.Instance.ID,
                                               CoreSecureErrorCode.UserCanceled, null);

                context.SecureChannel.SendAsync(message, null);

                Norvomex.Foundation.Channels.MessageProcessor.UnregisterSecure(context);
            }

            Logger.Trace("CancelConnectAsync: User canceled connecting.");
        }

        /// <summary>
        /// First message of the secure handshake, carrying this device's ID, name and avatar. The
        /// peer's reply arrives through MessageProcessor.
        /// </summary>
        private void SecureHello(CoreContext context)
        {
            Norvomex.Foundation.Channels.SecureProtocol.SecurePrepareMessage message =
                new Norvomex.Foundation.Channels.SecureProtocol.SecurePrepareMessage(CoreLocalDevice.Instance.ID,
                                                                         CoreLocalDevice.Instance.Name,
                                                                         CoreLocalDevice.Instance.Avatar);

            context.SecureChannel.SendAsync(message, null);
        }

        /// <summary>
        /// Allowed only while SecurityInfo is in the Prepare stage, and throws
        /// InvalidOperationException otherwise. The passphrase is stored before EncryptedBytes is
        /// read into the challenge with the session ID.
        /// </summary>
        private void SecureChallenge(CoreContext context, string unsecure)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (context.SecurityInfo == null)
                throw new ArgumentException("SecurityInfo was missing.", "context");

            SecurityInfo info = context.SecurityInfo;
            if (info.Stage != SecurityInfoStage.Prepare)
                throw new InvalidOperationException();

            info.Passphrase = unsecure.ToSecureString();

            SecureChallengeMessage message =
                new SecureChallengeMessage(CoreLocalDevice.Instance.ID,
                                           CoreLocalDevice.Instance.Name, CoreLocalDevice.Instance.Avatar,
                                           context.SecurityInfo.SessionID, context.SecurityInfo.EncryptedBytes);

            context.SecureChannel.SendAsync(message, null);
        }

        /// <summary>
        /// Answers a challenge. It stores the passphrase, adds one to the first random byte, moves
        /// the stage to Verify, then sends the session ID with EncryptedBytes.
        /// </summary>
        private bool SecureResponse(CoreContext context, string unsecure)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (context.SecurityInfo == null)
                throw new ArgumentException("SecurityInfo was missing.", "context");

            bool result = false;
            SecurityInfo info = context.SecurityInfo;
            try
            {
                info.Passphrase = unsecure.ToSecureString();
                // The byte cast wraps around: 0x7F becomes 0x80, and 0xFF becomes 0x00.
                info.RandomBytes[0] = (byte)(info.RandomBytes[0] + 1);
                info.Stage = SecurityInfoStage.Verify;

                SecureResponseMessage message =
                    new SecureResponseMessage(CoreLocalDevice.Instance.ID,
                                              info.SessionID, info.EncryptedBytes);

                context.SecureChannel.SendAsync(message, null);

                result = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Caught unexpected exception");
            }

            return result;
        }

        /// <summary>
        /// User abort of the secure handshake. It marks the context Canceled, sends UserCanceled to
        /// the peer and removes the context from the secure processor, whatever stage the handshake
        /// has reached.
        /// </summary>
        private void SecureCancel(CoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            context.Status = CoreContextStatus.Canceled;

            SecureExceptionMessage message =
                new SecureExceptionMessage(CoreLocalDevice.Instance.ID,
                                           CoreSecureErrorCode.UserCanceled, null);

            context.SecureChannel.SendAsync(message, null);

            Norvomex.Foundation.Channels.MessageProcessor.UnregisterSecure(context);
        }

        /// <summary>
        /// Throws ArgumentNullException for a null context. The exception reaches the caller only
        /// through EndDisconnect, and CancelConnect never calls that.
        /// </summary>
        private void Disconnect(CoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // CoreDevice.Empty with false marks this as the presence-off notice rather than an
            // announcement.
            PresenceMessage message = new PresenceMessage(CoreDevice.Empty, false);
            // The status changes first and does not wait for the send, so the channel's fault when
            // it closes is taken as this disconnect and not as a lost connection to recover.
            context.Status = CoreContextStatus.Disconnected;

            // The channel is closed in the send completion, so the presence-off message goes out
            // before the socket closes.
            context.CommandChannel.SendAsync(message, new Action(delegate()
            {
                context.CommandChannel.Close();
            }));
        }

        /// <summary>
        /// Answers an incoming request with a RECEIVE presence message carrying the local address
        /// of the command channel. The context is marked Connected once the send has been queued,
        /// without waiting for it to go out.
        /// </summary>
        private void Accept(CoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            PresenceMessage message = new PresenceMessage(CoreDevice.Empty, true) { Status = PresenceStatus.RECEIVE };
            message.IPs = context.CommandChannel.LocalIPEndPoint.Address.ToString();

            context.CommandChannel.SendAsync(message, null);
            context.Status = CoreContextStatus.Connected;
        }

        /// <summary>
        /// Tells the peer the request was refused and marks the context Rejected. The command
        /// channel is left open here.
        /// </summary>
        private void Reject(CoreContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            RejectMessage rejectmsg = new RejectMessage(context.TargetDevice);
            context.CommandChannel.SendAsync(rejectmsg, null);


            context.Status = CoreContextStatus.Rejected;
        }

        /// <summary>
        /// Remote view is served through the context's HTTP server, so the server is started if
        /// needed before permission is granted and sent to the peer.
        /// </summary>
        private void AllowRemoteView(CoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (context.HttpServer.Status != HttpServerStatus.Running)
                context.HttpServer.Start();

            context.IsRemoteViewAllowed = true;

            ControlMessage message = new ControlMessage(context.TargetDevice, ControlMessageContent.PermitContent, Command.RESPOND_PERMIT);
            context.CommandChannel.SendAsync(message, null);
        }

        /// <summary>
        /// Sends the same RESPOND_PERMIT command with reject content. The HTTP server's state is
        /// left as it is.
        /// </summary>
        private void RejectRemoteView(CoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            ControlMessage message = new ControlMessage(context.TargetDevice, ControlMessageContent.RejectContent, Command.RESPOND_PERMIT);
            context.CommandChannel.SendAsync(message, null);
        }

        /// <summary>
        /// Opens an outgoing session. It throws for a null context, null items or an empty list.
        /// All items are tagged Pending and linked to a new session, and the HTTP server is
        /// started. Then three messages go out in order: the session header, the file list, and the
        /// folder list, the last two only when non-empty.
        /// </summary>
        private void Send(CoreContext context, IEnumerable<CoreItemInfo> items)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (items == null)
                throw new ArgumentNullException("items");

            List<CoreItemInfo> list = items.ToList();
            if (list.Count == 0)
                throw new ArgumentException("The count of items is 0.", "items");

            // The GUID uses the N format, 32 hex digits without hyphens, as the session ID shared
            // with the peer. The session is recorded in OutgoingSessions before anything is sent.
            CoreSession session = new CoreSession(context, Guid.NewGuid().ToString("N"), items.Count());
            context.OutgoingSessions.Add(session);

            foreach (CoreItemInfo item in list)
            {
                item.Status = CoreItemStatus.Pending;
                item.Session = session;
            }

            // Started before any message names the items, so the peer can fetch them as soon as it
            // learns of them.
            if (context.HttpServer.Status != HttpServerStatus.Running)
                context.HttpServer.Start();

            #region PrepareMessage

            // Count and Size cover every item in the list. For example, two files of 100 and 250
            // bytes give Count 2 and Size 350.
            SessionMessageContent content = new SessionMessageContent()
            {
                SessionID = session.ID,
                Count = list.Count,
                Size = list.Sum(item => item.Length)
            };

            SessionMessage message = new SessionMessage(context.TargetDevice, content);

            context.CommandChannel.SendAsync(message, null);

            #endregion

            #region FilesMessage

            // Only File items go into this message, and each is also added to the session so its
            // progress can be tracked.
            List<CoreFileInfo> files = list.Where(item => item.Type == CoreItemType.File)
                                           .Select(item => item as CoreFileInfo).ToList();

            if (files.Count > 0)
            {
                files.ForEach(session.AddItem);

                // The target device's name is passed into each file's message content.
                string to = context.TargetDevice.Name;

                IEnumerable<FilesMessageContent> contents = files.Select(file => file.ToFilesMessageContent(session.ID, to));

                FilesMessage message1 = new FilesMessage(context.TargetDevice, contents);

                context.CommandChannel.SendAsync(message1, null);
            }

            #endregion

            #region FolderMessage

            // Same as the file list, for Directory items. Folder content carries only the session
            // ID, with no device name.
            List<CoreDirectoryInfo> folders = list.Where(item => item.Type == CoreItemType.Directory)
                                                  .Select(item => item as CoreDirectoryInfo).ToList();
            if (folders.Count > 0)
            {
                folders.ForEach(session.AddItem);

                IEnumerable<FolderMessageContent> contents = folders.Select(folder => folder.ToFolderMessageContent(session.ID));

                FolderMessage message2 = new FolderMessage(context.TargetDevice, contents);

                context.CommandChannel.SendAsync(message2, null);
            }

            #endregion
        }

        /// <summary>
        /// Checks the arguments once for the whole range and then cancels each item in turn. Every
        /// item gets its own CancelMessage.
        /// </summary>
        private void Cancel(CoreContext context, IEnumerable<CoreItemInfo> items)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (items == null)
                throw new ArgumentNullException("items");

            List<CoreItemInfo> list = items.ToList();
            if (list.Count == 0)
                throw new ArgumentException("The count of items is 0.", "items");

            foreach (CoreItemInfo item in list)
                this.Cancel(context, item);
        }
        /// <summary>
        /// Marks the item Canceled before telling the peer, so the local status changes even if the
        /// send later fails.
        /// </summary>
        private void Cancel(CoreContext context, CoreItemInfo item)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (item == null)
                throw new ArgumentNullException("item");

            item.Status = CoreItemStatus.Canceled;

            #region CancelMessage

            CancelMessageContent content = new CancelMessageContent() { ID = item.ID, ShareType = item.ShareType };

            CancelMessage message = new CancelMessage(context.TargetDevice, content);

            context.CommandChannel.SendAsync(message, null);

            #endregion

            // Upload the SendFile , SendSession end metrics.
            if (item.ShareType == CoreShareType.Send && item.Type == CoreItemType.Directory)
            {
                MetricsHandler.SendMetrics("SendFileToken", this, item);

                // The session is dropped from its context's outgoing list only after it has moved
                // past Pending, in enum order, and its metrics have been sent.
                if (item.Session != null && item.Session.Status > CoreSessionStatus.Pending)
                {
                    MetricsHandler.SendMetrics("SendSessionToken", this, item.Session);

                    item.Context.OutgoingSessions.Remove(item.Session);
                }
            }
        }

        #endregion

        #region Message Handler

        /// <summary>
        /// Maps every Messenger token this class handles to its handler. UnregisterMessages must
        /// list the same type, token and handler for each, or that subscription survives Close.
        /// </summary>
        private void RegisterMessages()
        {
            Messenger.Default.Register<PropertyChangedMessage<CoreItemStatus>>(this, "ItemStatusToken", OnItemStatusChanged);
            Messenger.Default.Register<PropertyChangedMessage<long>>(this, "BytesTransferredToken", OnBytesTransferredChanged);
            Messenger.Default.Register<PropertyChangedMessage<long>>(this, "ItemTransferRateToken", OnItemTransferRateChanged);

            Messenger.Default.Register<CoreContext>(this, "PeerRequestToken", OnPeerRequested);
            Messenger.Default.Register<CoreContext>(this, "PeerResponsedToken", OnPeerResponsed);
            Messenger.Default.Register<CoreContext>(this, "PeerSecureRequestedToken", OnPeerSecureRequested);
            Messenger.Default.Register<CoreContext>(this, "PeerSecureChallengedToken", OnPeerSecureChallenged);
            Messenger.Default.Register<CoreContext>(this, "PeerSecureVerifiedToken", OnPeerSecureVerified);
            Messenger.Default.Register<CoreContext>(this, "PeerSecureCanceledToken", OnPeerSecureCanceled);

            Messenger.Default.Register<CoreContext>(this, "RemoteViewRequestToken", OnRemoteViewRequested);
            Messenger.Default.Register<CoreContext>(this, "RemoteViewPhoneCancelToken", OnRemoteViewPhoneCancel);


            Messenger.Default.Register<bool>(this, "BrowseImagesRequestedToken", OnBrowseImagesRequested);
            Messenger.Default.Register<PropertyChangedMessage<CoreFileInfo>>(this, "BrowseImagesIndexChangedToken", OnBrowseImagesIndexChanged);

            Messenger.Default.Register<PropertyChangedMessage<object>>(this, "MetricsToken", OnMetrics);

            Messenger.Default.Register<CoreContext>(this, "CryptoAcceptDirectly", OnCryptoAcceptDirectly);

            Messenger.Default.Register<CoreContext>(this, "RecoverCommandChannelToken", OnRecoverCommandChannelToken);

            Messenger.Default.Register<int>(this, "TCPListenerPortOccupiedToken", OnTCPListenerPortOccupiedReported);
        }

        /// <summary>
        /// Mirror of RegisterMessages, called from Close before the listeners are stopped.
        /// </summary>
        private void UnregisterMessages()
        {
            Messenger.Default.Unregister<PropertyChangedMessage<CoreItemStatus>>(this, "ItemStatusToken", OnItemStatusChanged);
            Messenger.Default.Unregister<PropertyChangedMessage<long>>(this, "BytesTransferredToken", OnBytesTransferredChanged);
            Messenger.Default.Unregister<PropertyChangedMessage<long>>(this, "ItemTransferRateToken", OnItemTransferRateChanged);

            Messenger.Default.Unregister<CoreContext>(this, "PeerRequestToken", OnPeerRequested);
            Messenger.Default.Unregister<CoreContext>(this, "PeerResponsedToken", OnPeerResponsed);
            Messenger.Default.Unregister<CoreContext>(this, "PeerSecureRequestedToken", OnPeerSecureRequested);
            Messenger.Default.Unregister<CoreContext>(this, "PeerSecureChallengedToken", OnPeerSecureChallenged);
            Messenger.Default.Unregister<CoreContext>(this, "PeerSecureVerifiedToken", OnPeerSecureVerified);
            Messenger.Default.Unregister<CoreContext>(this, "PeerSecureCanceledToken", OnPeerSecureCanceled);

            Messenger.Default.Unregister<CoreContext>(this, "RemoteViewRequestToken", OnRemoteViewRequested);
            Messenger.Default.Unregister<CoreContext>(this, "RemoteViewPhoneCancelToken", OnRemoteViewPhoneCancel);

            Messenger.Default.Unregister<bool>(this, "BrowseImagesRequestedToken", OnBrowseImagesRequested);
            Messenger.Default.Unregister<PropertyChangedMessage<CoreFileInfo>>(this, "BrowseImagesIndexChangedToken", OnBrowseImagesIndexChanged);

            Messenger.Default.Unregister<PropertyChangedMessage<object>>(this, "MetricsToken", OnMetrics);

            Messenger.Default.Unregister<CoreContext>(this, "CryptoAcceptDirectly", OnCryptoAcceptDirectly);

            Messenger.Default.Unregister<CoreContext>(this, "RecoverCommandChannelToken", OnRecoverCommandChannelToken);

            Messenger.Default.Unregister<int>(this, "TCPListenerPortOccupiedToken", OnTCPListenerPortOccupiedReported);
        }

        /// <summary>
        /// The message's sender is cast to CoreItemInfo, so a sender of another type reaches
        /// subscribers as null.
        /// </summary>
        private void OnItemStatusChanged(PropertyChangedMessage<CoreItemStatus> message)
        {
            if (this.ItemStatusChanged != null)
                this.ItemStatusChanged(message.Sender as CoreItemInfo, message.NewValue);
        }

        private void OnBytesTransferredChanged(PropertyChangedMessage<long> message)
        {
            if (this.ItemBytesTransferredChanged != null)
                this.ItemBytesTransferredChanged(message.Sender as CoreItemInfo, message.NewValue);
        }

        private void OnItemTransferRateChanged(PropertyChangedMessage<long> message)
        {
            if (this.ItemTransferRateChanged != null)
                this.ItemTransferRateChanged(message.Sender as CoreItemInfo, message.NewValue);
        }

        /// <summary>
        /// Forwarders like this one do nothing when no subscriber is attached, so the message is
        /// dropped rather than queued.
        /// </summary>
        private void OnPeerRequested(CoreContext context)
        {
            if (this.PeerRequested != null)
                this.PeerRequested(context);
        }

        private void OnPeerResponsed(CoreContext context)
        {
            if (this.PeerResponsed != null)
                this.PeerResponsed(context);
        }

        private void OnPeerSecureRequested(CoreContext context)
        {
            if (this.PeerSecureRequested != null)
                this.PeerSecureRequested(context);
        }

        private void OnPeerSecureChallenged(CoreContext context)
        {
            if (this.PeerSecureChallenged != null)
                this.PeerSecureChallenged(context);
        }

        /// <summary>
        /// Handshake done: the secure channel is dropped and the peer is reached again over the
        /// plain command port. The context keeps the Status set during the handshake when
        /// ConnectUnsecure starts.
        /// </summary>
        private void OnPeerSecureVerified(CoreContext context)
        {
            MessageProcessor.UnregisterSecure(context);
            context.SecureChannel.Close();

            this.ConnectUnsecure(context);
        }

        private void OnPeerSecureCanceled(CoreContext context)
        {
            if (this.PeerSecureCanceled != null)
                this.PeerSecureCanceled(context);
        }

        private void OnRemoteViewRequested(CoreContext context)
        {
            if (RemoteViewRequested != null)
                RemoteViewRequested(context);
        }

        private void OnRemoteViewPhoneCancel(CoreContext context)
        {
            if (RemoteViewPhoneCanceled != null)
            {
                RemoteViewPhoneCanceled(context);
            }
        }

        /// <summary>
        /// Accepts on the thread that sent the message, without a Begin/End round trip, so
        /// exceptions from Accept surface to the sender.
        /// </summary>
        private void OnCryptoAcceptDirectly(CoreContext context)
        {
            this.Accept(context);
        }
        private void OnBrowseImagesRequested(bool message)
        {
            if (this.BrowseImagesRequested != null)
                this.BrowseImagesRequested(message);
        }

        /// <summary>
        /// Here the sender is read as the CoreContext the browse belongs to, not as an item.
        /// </summary>
        private void OnBrowseImagesIndexChanged(PropertyChangedMessage<CoreFileInfo> message)
        {
            if (this.BrowseImagesIndexChanged != null)
                this.BrowseImagesIndexChanged(message.Sender as CoreContext, message.NewValue);
        }

        private void OnServiceStartedCompleted(bool status)
        {
            if (ServiceStartedCompleted != null)
                ServiceStartedCompleted(status);
        }

        /// <summary>
        /// Moves metrics work off the sending thread onto the thread pool.
        /// </summary>
        private void OnMetrics(PropertyChangedMessage<object> message)
        {
            ThreadPool.QueueUserWorkItem(MetricsHandler.OnMetricsCallback, message);
        }

        /// <summary>
        /// Reconnects only the command channel. Any status set by the sender, such as
        /// LosingConnection, stays in place and decides how a failure is reported.
        /// </summary>
        private void OnRecoverCommandChannelToken(CoreContext context)
        {
            Logger.Trace("OnRecoverCommandChannelToken: Recovering command channel...");
            ConnectUnsecure(context);
        }

        /// <summary>
        /// The two properties are set on every report, but subscribers hear only the first report,
        /// because the event is cleared right after it is raised.
        /// </summary>
        private void OnTCPListenerPortOccupiedReported(int port)
        {
            this.IsPortOccupied = true;
            this.PortOccupied = port;

            if (TCPListenerPortOccupiedReported != null)
            {
                TCPListenerPortOccupiedReported(port);
                TCPListenerPortOccupiedReported = null;
            }
        }

        #endregion

        /// <summary>
        /// Shared by all methods here, including the static-context callbacks on worker threads.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
