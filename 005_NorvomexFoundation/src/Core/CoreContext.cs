/*
 * Holds the state of one connection with a remote device and ties its lifetime to the HTTP server
 * and the transfer managers. Construction registers the download and list servlets, while the
 * browse servlet is added and removed only through IsRemoteViewAllowed. Assigning CommandChannel
 * attaches a Faulted handler that moves Status to LosingConnection. The initiating side then sends
 * a recovery message, and the other side starts a 30-second fallback to Disconnected. Every Status
 * change raises ContextStatusChanged first and then runs its side effects. Terminal states
 * unregister the servlets, and all of them except Rejected also shut down the download manager.
 */
namespace Norvomex.Foundation.Core
{
    using System.Collections.Generic;

    using GalaSoft.MvvmLight.Messaging;

    using NLog;

    using Norvomex.Foundation.Channels;
    using Norvomex.Foundation.Download;
    using Norvomex.Foundation.Metrics;
    using Norvomex.Foundation.Security;
    using Norvomex.Foundation.Servlets;

    /// <summary>
    ///     Core object associate with a connection to or from a remote device.
    /// </summary>
    public class CoreContext
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Backing field for Status. Write it only through the property so that the change event
        /// and the teardown in its setter run.
        /// </summary>
        private CoreContextStatus status;
        private CommandChannel commandchannel;
        private SecureChannel secureChannel;

        /// <summary>
        /// The servlet instances are kept so that the same objects can later be passed to
        /// UnregisterHandler.
        /// </summary>
        private DownloadServlet downloadHandler;
        private BrowseDownloadServlet browseDownloadHandler;
        private ListServlet listHandler;

        public CoreContext()
        {
            IncomingSessions = new List<CoreSession>();
            OutgoingSessions = new List<CoreSession>();

            // HttpServer must be assigned before RegisterHandlers runs, because every registration
            // goes through it.
            HttpServer = HttpServerStarter.Instance;

            DownloadManager = new DownloadManager();
            PlayToDownloadManager = new PlayToDownloadManager();

            // Register the command handlers
            RegisterHandlers();
        }

        #region responer

        private void RegisterHandlers()
        {
            downloadHandler = new DownloadServlet { Context = this };
            HttpServer.RegisterHandler(downloadHandler);

            listHandler = new ListServlet { Context = this };
            HttpServer.RegisterHandler(listHandler);

            // browseDownloadHandler is handled in IsRemoteViewAllowed
        }

        /// <summary>
        /// Undoes RegisterHandlers. Through the IsRemoteViewAllowed setter it also unregisters the
        /// browse servlet, if one was ever created. The Status setter calls this for Canceled,
        /// Failed, Disconnected and Rejected.
        /// </summary>
        internal void UnregisterHandlers()
        {
            HttpServer.UnregisterHandler(downloadHandler);
            HttpServer.UnregisterHandler(listHandler);
            IsRemoteViewAllowed = false;
        }

        #endregion

        public bool IsConnectionInitiator { get; set; }
        
        #region properties

        /// <summary>
        ///     Gets or sets a value indicating whether local device grant target device browing local device public files.
        /// </summary>
        public bool IsRemoteViewAllowed
        {
            get
            {
                // Reports false until the setter has created the browse servlet, and after that
                // follows its AllowRemoteView flag.
                return browseDownloadHandler != null && browseDownloadHandler.AllowRemoteView;
            }

            internal set
            {
                if (value)
                {
                    // The servlet is created once and reused, so later toggles register and
                    // unregister the same instance.
                    if (browseDownloadHandler == null)
                    {
                        browseDownloadHandler = new BrowseDownloadServlet { Context = this };
                    }

                    browseDownloadHandler.AllowRemoteView = true;
                    HttpServer.RegisterHandler(browseDownloadHandler);
                }
                else
                {
                    // Turning remote view off before it was ever turned on leaves nothing to
                    // unregister.
                    if (browseDownloadHandler == null)
                    {
                        return;
                    }

                    HttpServer.UnregisterHandler(browseDownloadHandler);
                    browseDownloadHandler.AllowRemoteView = false;
                }
            }
        }

        public CoreDevice TargetDevice { get; internal set; }

        internal IList<CoreSession> IncomingSessions { get; set; }

        internal IList<CoreSession> OutgoingSessions { get; set; }

        internal CommandChannel CommandChannel
        {
            get
            {
                return commandchannel;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("value");
                }

                // Assigning the current channel again returns here, which leaves its Faulted
                // handler and the Status untouched.
                if(commandchannel == value)
                {
                    return;
                }

                // Closes the old channel whenever a different one replaces it.
                // Its Faulted handler is cleared first so that closing it does not move this
                // context to LosingConnection.
                if(commandchannel != null && commandchannel != value)
                {
                    commandchannel.Faulted = null;
                    commandchannel.Close();
                }

                // A replacement channel counts as recovery. Moving to Connected also makes the
                // Status setter record the transfer-mode metric.
                if (Status == CoreContextStatus.LosingConnection)
                {
                    Status = CoreContextStatus.Connected;
                }
                
                commandchannel = value;
                // Replaces any earlier Faulted handler on the new channel with one bound to this
                // context.
                commandchannel.Faulted = (sender, args) =>
                                    {
                                        if (Status == CoreContextStatus.Disconnected)
                                        {
                                            return; // we had intentionally disconnect
                                        }

                                        Status = CoreContextStatus.LosingConnection;

                                        // Only the initiating side tries to rebuild the channel.
                                        // The other side waits for a new channel and gives up
                                        // after 30000 ms if none is assigned.
                                        if (this.IsConnectionInitiator)
                                        {
                                            // let main logic to recover streaming channel
                                            Messenger.Default.Send(this, "RecoverCommandChannelToken");
                                        }
                                        else
                                        {
                                            this.DelayedDisconnect(30000);
                                        }
                                    };
            }
        }

        /// <summary>
        /// Runs a one-shot timer, because the first Elapsed stops and closes it. The handler runs
        /// on a thread-pool thread, so the Status change and its event fire there. Example: a fault
        /// at 0 s sets LosingConnection. If a new CommandChannel is assigned at 10 s, Status
        /// becomes Connected and the check at 30 s does nothing. Otherwise Status becomes
        /// Disconnected and the teardown runs.
        /// </summary>
        private void DelayedDisconnect(double interval)
        {
            var timer = new System.Timers.Timer(interval);
            timer.Elapsed += (o, eventArgs) =>
                                {
                                    timer.Stop();
                                    timer.Close();
                                    if (Status == CoreContextStatus.LosingConnection)
                                    {
                                        Status = CoreContextStatus.Disconnected;
                                    }
                                };
            timer.Start();
        }

        internal SecureChannel SecureChannel
        {
            get
            {
                return secureChannel;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("value");
                }
                // Unlike CommandChannel, replacing the secure channel does not close the previous
                // one.
                secureChannel = value;
            }
        }

        internal HttpServerStarter HttpServer { get; set; }

        internal DownloadManager DownloadManager { get; set; }

        internal PlayToDownloadManager PlayToDownloadManager { get; set; }

        //
        // Summary:
        //     Gets or sets the
        //     Norvomex.Foundation.Core.CoreContextStatus for the coreContext.
        //
        // Returns:
        //     Norvomex.Foundation.Core.CoreContextStatus.
        internal CoreContextStatus Status
        {
            get { return status; }
            set
            {
                // Setting the current value again does not log, raise the event or repeat the
                // teardown.
                if (status == value)
                {
                    return;
                }

                Logger.Trace(
                    "Status changed from {0} to {1}",
                    status,
                    value);
                status = value;

                // Subscribers see the new status before the cleanup below has run.
                if (ContextStatusChanged != null)
                {
                    ContextStatusChanged(this, status);
                }

                switch (status)
                {
                    case CoreContextStatus.Canceled:
                    case CoreContextStatus.Failed:
                    case CoreContextStatus.Disconnected:
                        MessageProcessor.UnregisterUnsecure(this);
                        this.UnregisterHandlers();
                        DownloadManager.Shutdown();
                        break;

                    // Rejected leaves the download manager running, unlike the other terminal
                    // states.
                    case CoreContextStatus.Rejected:
                        MessageProcessor.UnregisterUnsecure(this);
                        this.UnregisterHandlers();
                        break;

                    case CoreContextStatus.Connected:
                        // IsSecured is read at the moment of connecting, so it must be set before
                        // Status becomes Connected for the metric to be right.
                        MetricsCollection.GetMetricsInstance().SecureModeSetting(
                            "Transfer", 
                            this.IsSecured ? "Secure" : "Easy");
                        break;
                    case CoreContextStatus.LosingConnection:
                        break;
                    default:
                        break;
                }
            }
        }

        public bool IsSecured { get; set; }

        public SecurityInfo SecurityInfo { get; set; }
        #endregion

        public event System.Action<CoreContext, IEnumerable<CoreItemInfo>> ItemListReceived;

        public event System.Action<CoreContext, CoreContextStatus> ContextStatusChanged;

        /// <summary>
        /// Passes a received item list to subscribers, with this context as the sender. It does
        /// nothing when there are no subscribers.
        /// </summary>
        internal void FireItemListReceivedEvent(IEnumerable<CoreItemInfo> args)
        {
            if (this.ItemListReceived != null)
            {
                this.ItemListReceived(this, args);
            }
        }
    }
}
