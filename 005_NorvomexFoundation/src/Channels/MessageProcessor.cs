/*
 * Routes messages that arrive on command and secure channels to per-device processors. The
 * processors are kept in two static dictionaries keyed by device ID: one for plain connections and
 * one for secure pairings in progress. MessageProcessing finds or creates the processor for a
 * command-channel message, rebinds its channel and endpoint, and dispatches by message type
 * through a handler table built in the constructor. The handlers update transfer items, sessions
 * and context status, and broadcast tokens through the MvvmLight messenger.
 * SecureMessageProcessing parses binary secure messages by header type and walks a Prepare,
 * Challenge, Response, Verify sequence on the processor keyed by the message ID. A processor whose
 * context authenticates moves from the secure dictionary to the plain one when its device then
 * sends presence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using Norvomex.Foundation.Channels.SecureProtocol;
using Norvomex.Foundation.Channels.UnsecureProtocol;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.Metrics;
using Norvomex.Foundation.PlusFeatures;
using Norvomex.Foundation.Security;
using NLog;

namespace Norvomex.Foundation.Channels
{
    /// <summary>
    /// One instance exists per remote device, and its instance handlers act on its Context. The
    /// static members own the registries and pick the instance for each incoming message.
    /// </summary>
    internal class MessageProcessor
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds processors for devices on the plain command channel, keyed by device ID. An
        /// empty-string key marks a processor whose device ID is not known yet; MessageProcessing
        /// re-keys it once a message comes from the matching remote endpoint.
        /// </summary>
        private static readonly IDictionary<string, MessageProcessor> MessageProcessors
            = new Dictionary<string, MessageProcessor>();

        /// <summary>
        /// Holds processors still in secure pairing, keyed by the ID from the Prepare message.
        /// IsProcessing counts these too, so one pending pairing makes any new Prepare get a busy
        /// reply.
        /// </summary>
        private static readonly IDictionary<string, MessageProcessor> SecureMessageProcessors
            = new Dictionary<string, MessageProcessor>();

        /// <summary>
        /// Maps a message's MessageType string to its instance handler. It is filled once per
        /// instance in the constructor, and OnReceivedMessage drops types that are not in it.
        /// </summary>
        private readonly IDictionary<string, Action<Message>> messageHandlers
            = new Dictionary<string, Action<Message>>();

        internal MessageProcessor(CoreContext context)
        {
            Context = context;

            // NOTE: The key is the actual message type.
            messageHandlers.Add(new KeyValuePair<string, Action<Message>>("contents_session", SessionMessageHandler));
            messageHandlers.Add(new KeyValuePair<string, Action<Message>>("content_items", FilesMessageHandler));
            messageHandlers.Add(new KeyValuePair<string, Action<Message>>("contents_notify", FolderMessageHandler));
            messageHandlers.Add(new KeyValuePair<string, Action<Message>>("user_presence", PresenceMessageHandler));
            messageHandlers.Add(new KeyValuePair<string, Action<Message>>("content_item_error", ErrorMessageHandler));
            messageHandlers.Add(new KeyValuePair<string, Action<Message>>("cancel_shared_item", CancelMessageHandler));
            messageHandlers.Add(new KeyValuePair<string, Action<Message>>("user_kicked", RejectMessageHandler));
            messageHandlers.Add(new KeyValuePair<string, Action<Message>>("content_item_exist", SkipMessageHandler));
            messageHandlers.Add(new KeyValuePair<string, Action<Message>>("control_message", ControlMessageHandler));
        }

        internal CoreContext Context { get; private set; }

        /// <summary>
        /// Checking ContainsKey before indexing keeps an unknown type from throwing; such a message
        /// only produces a trace entry.
        /// </summary>
        private void OnReceivedMessage(Message message)
        {
            if (!messageHandlers.ContainsKey(message.MessageType))
            {
                Logger.Trace("OnReceivedMessage: No handler is available for type {0}", message.MessageType);
                return;
            }

            messageHandlers[message.MessageType].Invoke(message);
        }

        /// <summary>
        /// Adds a processor for the context's target device unless one already exists under that
        /// ID, then subscribes MessageProcessing to the context's command channel. The subscription
        /// is made on every call, including when the processor was already registered.
        /// </summary>
        internal static void RegisterUnsecure(CoreContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (!MessageProcessors.ContainsKey(context.TargetDevice.ID))
            {
                MessageProcessors.Add(context.TargetDevice.ID, new MessageProcessor(context));
            }

            context.CommandChannel.MessageReceived += MessageProcessing;
        }

        /// <summary>
        /// Returns false without subscribing when a secure processor for this device ID already
        /// exists. It returns true only after both the registry entry and the secure channel
        /// subscription are in place.
        /// </summary>
        internal static bool RegisterSecure(CoreContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (SecureMessageProcessors.ContainsKey(context.TargetDevice.ID))
            {
                return false;
            }

            SecureMessageProcessors.Add(context.TargetDevice.ID, new MessageProcessor(context));
            context.SecureChannel.MessageReceived += SecureMessageProcessing;
            return true;
        }

        /// <summary>
        /// Removes only the registry entry; no channel event is unsubscribed here. A missing ID is
        /// a no-op.
        /// </summary>
        internal static void UnregisterUnsecure(CoreContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            string id = context.TargetDevice.ID;
            if (MessageProcessors.ContainsKey(id))
            {
                MessageProcessors.Remove(id);
            }
        }

        /// <summary>
        /// Removes only the secure registry entry for the target device ID; a missing ID is a no-op
        /// and the secure channel is left open.
        /// </summary>
        internal static void UnregisterSecure(CoreContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            string id = context.TargetDevice.ID;
            if (SecureMessageProcessors.ContainsKey(id))
            {
                SecureMessageProcessors.Remove(id);
            }
        }

        /// <summary>
        /// Dispatches remote-control messages by content Type. "ppt" and "photo" go to their
        /// PlusFeatures handlers, each recording a metrics click. Any other type counts as remote
        /// view only when the numeric command is 50 or more.
        /// </summary>
        private void ControlMessageHandler(Message message)
        {
            var msg = ControlMessage.CreateFormMessageBase(message);
            if (msg == null)
            {
                return;
            }

            Command command = msg.Command;
            string type = msg.MessageContent.Type;
            Logger.Trace("ControlMessageHandler: Type: {0}, Command: {1}", type, command);

            switch (type)
            {
                case "ppt":
                    MetricsCollection.GetMetricsInstance().BtnClick("PlusFeatures_PPTControl");
                    PPTHandler.OnCommand(command);
                    break;

                case "photo":
                    MetricsCollection.GetMetricsInstance().BtnClick("PlusFeatures_Photo");
                    PlayToHandler.OnCommand(Context, command, msg);
                    break;

                default:
                    // A command whose numeric value is below 50 has no handler outside the ppt and
                    // photo types. For example, a command value of 12 with type "file" is logged
                    // as a warning and ignored.
                    if ((int)msg.Command < 50)
                    {
                        Logger.Warn("ControlMessageHandler: No handler was available for this CONTROL command.");
                        break;
                    }

                    MetricsCollection.GetMetricsInstance().BtnClick("PlusFeatures_RemoteView");
                    // Only a REQUEST_PERMIT that carries a Permit value is acted on. Other
                    // remote-view commands at 50 or above only record the metrics click.
                    if (Command.REQUEST_PERMIT == msg.Command && msg.MessageContent.Permit != null)
                    {
                        int permit = (int)msg.MessageContent.Permit;
                        switch (permit)
                        {
                            // Permit 1 makes sure the HTTP server is running before the grant is
                            // sent. The peer then gets RESPOND_PERMIT with Permit 1, Result 0 and
                            // Type "file", and the UI is told afterwards.
                            case 1:
                                if (Context.HttpServer.Status != Servlets.HttpServerStatus.Running)
                                {
                                    Context.HttpServer.Start();
                                }

                                var content = new ControlMessageContent
                                {
                                    Permit = 1,
                                    Result = 0,
                                    Type = "file"
                                };

                                var response = new ControlMessage(
                                    Context.TargetDevice, content, Command.RESPOND_PERMIT);
                                Context.CommandChannel.SendAsync(response);

                                Messenger.Default.Send(Context, "RemoteViewRequestToken");
                                break;
                            // Permit 3 only raises RemoteViewPhoneCancelToken; nothing is sent
                            // back to the peer, and the HTTP server is left as it is.
                            case 3:
                                Messenger.Default.Send(Context, "RemoteViewPhoneCancelToken");
                                break;
                            default:
                                Logger.Warn("ControlMessageHandler: Unhandled permit: {0}", permit);
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles "content_item_exist" by looking only in outgoing sessions. The item is marked
        /// Transferred with BytesTransferred set to Length, so a 4096-byte item reads 4096 of 4096.
        /// Item metrics are then recorded and the session may be closed.
        /// </summary>
        private void SkipMessageHandler(Message message)
        {
            SkipMessage msg = SkipMessage.CreateFormMessageBase(message);
            if (msg == null)
            {
                return;
            }

            string id = msg.MessageContent.ID;
            Logger.Trace("SkipMessageHandler: Skipping item: {0}", id);
            CoreItemInfo itemInfo = Context.OutgoingSessions.GetItemByID(id);
            if (itemInfo != null)
            {
                itemInfo.Status = CoreItemStatus.Transferred;
                itemInfo.BytesTransferred = itemInfo.Length;
                ManageItemMetrics(itemInfo);
                UpdateSessionStatus(itemInfo);
            }
            else
            {
                Logger.Warn("SkipMessageHandler: Cannot find the item with such an ID.");
            }
        }

        /// <summary>
        /// Send items report metrics with this processor as the second argument, receive items with
        /// null. Any other share type records nothing.
        /// </summary>
        private void ManageItemMetrics(CoreItemInfo itemInfo)
        {
            if (itemInfo == null)
            {
                return;
            }

            switch (itemInfo.ShareType)
            {
                case CoreShareType.Send:
                    MetricsHandler.SendMetrics("SendFileToken", this, itemInfo);
                    break;

                case CoreShareType.Receive:
                    MetricsHandler.SendMetrics("ReceiveFileToken", null, itemInfo);
                    break;
            }
        }

        /// <summary>
        /// Removes a finished session (Cancelled or Completed) from whichever list holds it, trying
        /// the outgoing list first. Session metrics are sent only when a removal succeeded, so a
        /// session already removed is not reported again. itemInfo.Session must be set, since it is
        /// read without a null check.
        /// </summary>
        private void UpdateSessionStatus(CoreItemInfo itemInfo)
        {
            if (itemInfo.Session.Status == CoreSessionStatus.Cancelled ||
                itemInfo.Session.Status == CoreSessionStatus.Completed)
            {
                if (Context.OutgoingSessions.Remove(itemInfo.Session))
                {
                    MetricsHandler.SendMetrics("SendSessionToken", this, itemInfo.Session);
                }
                else if (Context.IncomingSessions.Remove(itemInfo.Session))
                {
                    MetricsHandler.SendMetrics("ReceiveSessionToken", this, itemInfo.Session);
                }
            }
        }

        /// <summary>
        /// Marks this context Rejected only when the rejected device ID equals the local device's
        /// ID; a rejection naming another device is ignored.
        /// </summary>
        private void RejectMessageHandler(Message message)
        {
            RejectMessage msg = RejectMessage.CreateFormMessageBase(message);
            if (msg == null)
            {
                return;
            }

            string target = msg.RejectedDeviceID;
            if (target == CoreLocalDevice.Instance.ID)
            {
                Logger.Trace("SkipMessageHandler: Rejected by device: {0}", target);
                Context.Status = CoreContextStatus.Rejected;
            }
        }

        /// <summary>
        /// Searches incoming sessions first, then outgoing ones. Every item found is marked
        /// Canceled and its transfer timer is closed, but metrics and session removal happen only
        /// for outgoing directory items.
        /// </summary>
        private void CancelMessageHandler(Message message)
        {
            CancelMessage msg = CancelMessage.CreateFormMessageBase(message);
            if (msg == null)
            {
                return;
            }

            string id = msg.MessageContent.ID;
            CoreItemInfo itemInfo = GetItemByID(id);
            if (itemInfo == null)
            {
                return;
            }

            Logger.Trace("SkipMessageHandler: Canceling item: {0}", id);
            itemInfo.Status = CoreItemStatus.Canceled;
            itemInfo.CloseTransferTimer();

            if (itemInfo.ShareType == CoreShareType.Send &&
                itemInfo.Type == CoreItemType.Directory)
            {
                MetricsHandler.SendMetrics("SendFileToken", this, itemInfo);
                // Unlike UpdateSessionStatus, this tries only the outgoing list and tolerates a
                // null session.
                if (itemInfo.Session != null &&
                    (itemInfo.Session.Status == CoreSessionStatus.Cancelled ||
                    itemInfo.Session.Status == CoreSessionStatus.Completed))
                {
                    if (Context.OutgoingSessions.Remove(itemInfo.Session))
                    {
                        MetricsHandler.SendMetrics("SendSessionToken", this, itemInfo.Session);
                    }
                }
            }
        }

        /// <summary>
        /// Incoming sessions win when both lists hold an item with the same ID; null is returned
        /// when neither does.
        /// </summary>
        private CoreItemInfo GetItemByID(string id)
        {
            CoreItemInfo itemInfo = Context.IncomingSessions.GetItemByID(id);
            if (itemInfo != null)
            {
                return itemInfo;
            }

            itemInfo = Context.OutgoingSessions.GetItemByID(id);
            return itemInfo;
        }

        /// <summary>
        /// Marks the found item Error with the peer's error type. Metrics always use SendFileToken,
        /// whether the item is sent or received, and then the session may be closed.
        /// </summary>
        private void ErrorMessageHandler(Message message)
        {
            ErrorMessage msg = ErrorMessage.CreateFormMessageBase(message);
            if (msg == null)
            {
                return;
            }

            ErrorMessageContent content = msg.MessageContent;
            Logger.Trace("ErrorMessageHandler: ID: {0}, {1}, Error: {2}", content.ID, content.ShareType, content.ErrorType);
            CoreItemInfo itemInfo = GetItemByID(content.ID);
            if (itemInfo == null)
            {
                return;
            }

            itemInfo.Status = CoreItemStatus.Error;
            itemInfo.Error = content.ErrorType;
            MetricsHandler.SendMetrics("SendFileToken", this, itemInfo);
            UpdateSessionStatus(itemInfo);
        }

        /// <summary>
        /// Online presence marks the context Connected and publishes the hotspot SSID. Offline
        /// presence answers with an offline PresenceMessage and closes the command channel only in
        /// the send callback, so the goodbye is handed to the channel before the close. The status
        /// becomes Disconnected immediately, without waiting for the callback.
        /// </summary>
        private void PresenceMessageHandler(Message message)
        {
            PresenceMessage msg = PresenceMessage.CreateFromMessageBase(message);
            if (msg == null)
            {
                return;
            }

            Logger.Trace("PresenceMessageHandler: IsOnline? {0}", msg.IsOnline);
            if (msg.IsOnline)
            {
                // The connection is established.
                Context.Status = CoreContextStatus.Connected;
                Messenger.Default.Send(msg.HotSpotSSID, "ConnectedPCToken");

            }
            else
            {
                // The user leaves.
                var goodbye = new PresenceMessage(CoreDevice.Empty, false);
                Context.CommandChannel.SendAsync(goodbye, () => Context.CommandChannel.Close());
                Context.Status = CoreContextStatus.Disconnected;
            }
        }

        /// <summary>
        /// Each listed folder joins a session. The first folder without a SessionID creates a new
        /// session sized to the whole list, and later folders without one share it. A folder that
        /// carries an ID joins that session, which is looked up in IncomingSessions. Every folder
        /// starts downloading, and the item list event fires once the session holds as many items
        /// as its capacity.
        /// </summary>
        private void FolderMessageHandler(Message message)
        {
            FolderMessage msg = FolderMessage.CreateFormMessageBase(message);
            if (msg == null)
            {
                return;
            }

            string sessionid = null;
            foreach (var folder in msg.MessageContents)
            {
                // Trace: folders A and B arrive without IDs. A creates session "x" with capacity 2
                // and takes its ID, then B finds sessionid already set and takes "x" from the next
                // check.
                if (string.IsNullOrEmpty(folder.SessionID) && string.IsNullOrEmpty(sessionid))
                {
                    sessionid = Guid.NewGuid().ToString("N");
                    var sessionInfo = new CoreSession(Context, sessionid, msg.MessageContents.Count());
                    folder.SessionID = sessionid;
                    Context.IncomingSessions.Add(sessionInfo);
                }

                if (string.IsNullOrEmpty(folder.SessionID))
                {
                    folder.SessionID = sessionid;
                }

                Logger.Trace("FolderMessageHandler: Session ID: {0}", folder.SessionID);
                CoreSession session = Context.IncomingSessions.FirstOrDefault(s => s.ID == folder.SessionID);
                CoreDirectoryInfo folderInfo = CoreItemManager.ToCoreDirectoryInfo(folder, Context);
                folderInfo.ShareType = CoreShareType.Receive;
                session.AddItem(folderInfo);

                // When all the files in this folder have been received,
                // then send a SkipMessage.
                folderInfo.TransferEnded += () =>
                {
                    // The handler is attached before DownloadAsync starts, so an early end of
                    // transfer is still seen. A skip message for the folder is sent only if the
                    // folder has no children when its transfer ends.
                    if (folderInfo.Children.Count == 0)
                    {
                        var content = new SkipMessageContent
                        {
                            ID = folderInfo.ID,
                            IsCollection = true,
                            Path = folderInfo.FullName
                        };
                        var skip = new SkipMessage(Context.TargetDevice, content);
                        Context.CommandChannel.SendAsync(skip);
                    }
                };

                Context.DownloadManager.DownloadAsync(folderInfo);

                Logger.Trace("FolderMessageHandler: Downloading: {0}", folderInfo.FullName);
                // The capacity may come from SessionMessageHandler, in which case this fires only
                // after that many items have arrived, possibly across several messages.
                if (session.Capacity == session.ItemsCount)
                {
                    Context.FireItemListReceivedEvent(session.Items);
                }
            }
        }

        /// <summary>
        /// Groups items into sessions the same way folders are grouped, except that a file carrying
        /// its own SessionID also becomes the sessionid for following files that lack one.
        /// </summary>
        private void FilesMessageHandler(Message message)
        {
            FilesMessage msg = FilesMessage.CreateFormMessageBase(message);
            if (msg == null)
            {
                return;
            }

            string sessionid = null;
            foreach (FilesMessageContent file in msg.MessageContents)
            {
                // Trace: three files arrive with IDs "", "s1" and "". The first creates a new
                // session with capacity 3, the second switches sessionid to "s1", and the third
                // then joins "s1".
                if (string.IsNullOrEmpty(file.SessionID) && string.IsNullOrEmpty(sessionid))
                {
                    sessionid = Guid.NewGuid().ToString("N");
                    var sessionInfo = new CoreSession(Context, sessionid, msg.MessageContents.Count());
                    file.SessionID = sessionInfo.ID;
                    Context.IncomingSessions.Add(sessionInfo);
                }

                if (string.IsNullOrEmpty(file.SessionID))
                {
                    file.SessionID = sessionid;
                }
                else
                {
                    sessionid = file.SessionID;
                }

                Logger.Trace("FilesMessageHandler: Session ID: {0}", sessionid);
                CoreSession session = Context.IncomingSessions.FirstOrDefault(s => s.ID == sessionid);
                CoreFileInfo fileInfo = CoreItemManager.ToCoreFileInfo(file, Context);
                fileInfo.ShareType = CoreShareType.Receive;
                session.AddItem(fileInfo);

                Logger.Trace("FilesMessageHandler: Target: {0}", fileInfo.FullName);
                Context.DownloadManager.DownloadAsync(fileInfo);
                Logger.Trace("FilesMessageHandler: Adding it to download sequence.");
                if (session.Capacity == session.ItemsCount)
                {
                    Context.FireItemListReceivedEvent(session.Items);
                }
            }
        }

        /// <summary>
        /// Pre-announces an incoming session with the peer's ID and item count. Later content_items
        /// or contents_notify messages carrying that ID join it, and the item list event fires once
        /// Count items have been added.
        /// </summary>
        private void SessionMessageHandler(Message message)
        {
            SessionMessage msg = SessionMessage.CreateFormMessageBase(message);
            if (msg == null)
            {
                return;
            }

            string sessionID = msg.MessageContent.SessionID;
            long count = msg.MessageContent.Count;
            Logger.Trace("SessionMessageHandler: Received session ID: {0} with count: {1}", sessionID, count);

            Context.IncomingSessions.Add(new CoreSession(Context, sessionID, msg.MessageContent.Count));
        }

        /// <summary>
        /// True while any plain or secure processor is registered; SecureMessageProcessing uses it
        /// to answer a new Prepare with UserBusy.
        /// </summary>
        internal static bool IsProcessing()
        {
            return MessageProcessors.Count > 0 || SecureMessageProcessors.Count > 0;
        }

        /// <summary>
        /// Handles command-channel events in this order. First, a processor under an empty ID whose
        /// channel's remote endpoint matches the sender is re-keyed to the source device ID and
        /// adopts this channel. Next, a known source ID gets its channel and endpoint refreshed and
        /// its message dispatched. Otherwise only presence is considered: it either completes a
        /// secure pairing or creates a processor for a newly online device.
        /// </summary>
        internal static void MessageProcessing(object sender, MessageReceivedEventArgs args)
        {
            var channel = sender as CommandChannel;
            if (channel == null)
            {
                return;
            }

            // Removing and adding inside the foreach is followed directly by return, so
            // enumeration never continues over the changed dictionary.
            foreach (string key in MessageProcessors.Keys)
            {
                MessageProcessor processor = MessageProcessors[key];
                if (string.IsNullOrEmpty(key) &&
                    processor.Context.CommandChannel.RemoteIPEndPoint.Equals(args.RemoteIPEndPoint))
                {
                    MessageProcessors.Remove(key);
                    MessageProcessors.Add(args.Message.SourceDeviceID, processor);
                    processor.Context.CommandChannel = channel;

                    // The old target object's endpoint is updated first; the context then switches
                    // to a new device built from the presence and becomes Connected.
                    if (args.Message.PacketType == "presence" ||
                        args.Message.MessageType == "user_presence")
                    {
                        // This is the actual target device registered by the user.
                        var target = CoreDevice.FromMessage(
                            PresenceMessage.CreateFromMessageBase(args.Message), args.RemoteIPEndPoint);
                        processor.Context.TargetDevice.CurrentEndPoint.EndPoint = args.RemoteIPEndPoint;
                        processor.Context.TargetDevice = target;
                        processor.Context.Status = CoreContextStatus.Connected;
                    }

                    // PeerResponsedToken is sent for any message that re-keys the entry, presence
                    // or not, and that message is not passed to a type handler.
                    Messenger.Default.Send(processor.Context, "PeerResponsedToken");
                    return;
                }
            }

            // For a known device, channel and endpoint are taken from every message before
            // dispatch, so replies go over the connection the device last used.
            if (MessageProcessors.ContainsKey(args.Message.SourceDeviceID))
            {
                MessageProcessor processor = MessageProcessors[args.Message.SourceDeviceID];
                processor.Context.CommandChannel = channel;
                processor.Context.TargetDevice.CurrentEndPoint.EndPoint = args.RemoteIPEndPoint;
                processor.OnReceivedMessage(args.Message);
            }
            else
            {
                if (args.Message.PacketType == "presence" ||
                    args.Message.MessageType == "user_presence")
                {
                    PresenceMessage presence = PresenceMessage.CreateFromMessageBase(args.Message);
                    // A secure processor under this ID means pairing ran on the secure channel. If
                    // it is not authenticated, the peer gets a RejectMessage and the processor
                    // stays in the secure registry.
                    if (SecureMessageProcessors.ContainsKey(args.Message.SourceDeviceID))
                    {
                        MessageProcessor processor = SecureMessageProcessors[args.Message.SourceDeviceID];
                        CoreContext context = processor.Context;
                        // Verify the security information.
                        if (!context.SecurityInfo.IsAuthenticated)
                        {
                            CoreDevice rejected = CoreDevice.FromMessage(presence, args.RemoteIPEndPoint);
                            channel.SendAsync(new RejectMessage(rejected));
                            return;
                        }

                        // Once authenticated, the processor moves registries, so later messages
                        // from this ID take the known-device path above.
                        SecureMessageProcessors.Remove(args.Message.SourceDeviceID);
                        MessageProcessors.Add(args.Message.SourceDeviceID, processor);

                        context.CommandChannel = channel;
                        context.TargetDevice = CoreDevice.FromMessage(presence, args.RemoteIPEndPoint);
                        Messenger.Default.Send(context, "PeerRequestToken");
                    }
                    else if (presence != null && presence.IsOnline)
                    {
                        // Only an online presence from an unknown device creates a new context and
                        // processor. An offline or unparsable presence, and any other message type
                        // from an unknown device, is dropped.
                        var context = new CoreContext
                        {
                            CommandChannel = channel,
                            TargetDevice = CoreDevice.FromMessage(presence, args.RemoteIPEndPoint)
                        };
                        MessageProcessors.Add(args.Message.SourceDeviceID, new MessageProcessor(context));
                        Messenger.Default.Send(context, "PeerRequestToken");
                    }
                }
            }
        }

        /// <summary>
        /// Parses the raw bytes according to the header's message type and routes each message to
        /// the processor keyed by the ID inside it; messages for unknown IDs are parsed and
        /// discarded. The Response, Verify and Exception parsers also take header.MessageLength,
        /// while Prepare and Challenge do not.
        /// </summary>
        internal static void SecureMessageProcessing(object sender, SecureMessageReceivedEventArgs args)
        {
            if (args == null)
            {
                return;
            }

            var channel = sender as SecureChannel;
            if (channel == null)
            {
                return;
            }

            SecureMessageHeader header = args.Header;

            using (var mem = new MemoryStream(args.RawMessage))
            {
                using (var buffer = new BinaryReader(mem))
                {
                    switch (header.MessageType)
                    {
                        case CoreSecureMessageType.Prepare:
                            SecurePrepareMessage prepare = SecurePrepareMessage.Parse(buffer);
                            string prepareID = prepare.ID;

                            // Any existing processor, plain or secure, makes the local side busy:
                            // the peer receives UserBusy and no processor is created.
                            if (IsProcessing())
                            {
                                SecureExceptionMessage busy = new SecureExceptionMessage(
                                     CoreLocalDevice.Instance.ID, CoreSecureErrorCode.UserBusy, null);
                                channel.SendAsync(busy);
                            }
                            else
                            {
                                // The new context carries only the secure channel and IsSecured;
                                // HandlePrepareMessage fills in the target device and security
                                // info.
                                var processor = new MessageProcessor(new CoreContext { SecureChannel = channel, IsSecured = true });
                                // Add would throw on a duplicate ID, but IsProcessing being false
                                // guarantees both registries are empty at this point.
                                SecureMessageProcessors.Add(prepareID, processor);
                                processor.HandlePrepareMessage(prepare);
                            }
                            break;

                        case CoreSecureMessageType.Challenge:
                            SecureChallengeMessage challenge = SecureChallengeMessage.Parse(buffer);
                            if (SecureMessageProcessors.ContainsKey(challenge.ID))
                            {
                                SecureMessageProcessors[challenge.ID].HandleChallengeMessage(challenge);
                            }
                            break;

                        case CoreSecureMessageType.Response:
                            SecureResponseMessage response = SecureResponseMessage.Parse(buffer, header.MessageLength);
                            if (SecureMessageProcessors.ContainsKey(response.ID))
                            {
                                SecureMessageProcessors[response.ID].HandleResponseMessage(response);
                            }
                            break;

                        case CoreSecureMessageType.Verify:
                            SecureVerifyMessage verify = SecureVerifyMessage.Parse(buffer, header.MessageLength);
                            if (SecureMessageProcessors.ContainsKey(verify.ID))
                            {
                                SecureMessageProcessors[verify.ID].HandleVerifyMessage(verify);
                            }
                            break;

                        case CoreSecureMessageType.Exception:
                            SecureExceptionMessage exception = SecureExceptionMessage.Parse(buffer, header.MessageLength);
                            if (SecureMessageProcessors.ContainsKey(exception.ID))
                            {
                                SecureMessageProcessors[exception.ID].HandleExceptionMessage(exception);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Records the peer's ID, name and avatar as the target device and sets a Prepare-stage
        /// SecurityInfo, then asks the UI through PeerSecureRequestedToken. The target ID equals
        /// the registry key, which HandleExceptionMessage relies on for removal.
        /// </summary>
        internal void HandlePrepareMessage(SecurePrepareMessage message)
        {
            var info = new SecurityInfo(SecurityInfoStage.Prepare);
            Context.TargetDevice = new CoreDevice
            {
                ID = message.ID,
                Name = message.Name,
                Avatar = message.Avatar
            };
            Context.SecurityInfo = info;
            Messenger.Default.Send(Context, "PeerSecureRequestedToken");
        }

        /// <summary>
        /// Replaces SecurityInfo with a Response-stage one holding the challenge's session ID, cast
        /// to int, and its crypto code, then raises PeerSecureChallengedToken.
        /// HandleResponseMessage later compares incoming session IDs against this stored value.
        /// </summary>
        internal void HandleChallengeMessage(SecureChallengeMessage message)
        {
            var info = new SecurityInfo(SecurityInfoStage.Response)
            {
                SessionID = (int)message.SessionID,
                SecretBytes = message.CryptoCode,
                EncryptedBytes = message.CryptoCode
            };

            Context.SecurityInfo = info;
            Messenger.Default.Send(Context, "PeerSecureChallengedToken");
        }

        /// <summary>
        /// Ignores a response when no SecurityInfo exists or its session ID differs from the stored
        /// one. Otherwise it stores the response's crypto code, moves to the Verify stage, copies
        /// RandomBytes and decrements the first byte of the live RandomBytes, then compares the
        /// copy with the result. Equality sets IsAuthenticated and Success, anything else gives
        /// VerificationError, and a SecureVerifyMessage with that code is sent either way.
        /// </summary>
        internal void HandleResponseMessage(SecureResponseMessage response)
        {
            var info = Context.SecurityInfo;
            if (info == null)
            {
                return;
            }

            if (info.SessionID != response.SessionID)
            {
                return;
            }

            byte[] origin = (byte[])Context.SecurityInfo.RandomBytes.Clone();
            info.EncryptedBytes = response.CryptoCode;
            info.Stage = SecurityInfoStage.Verify;
            info.RandomBytes[0] -= 1;
            byte[] decrypted = info.RandomBytes;

            CoreSecureErrorCode code;
            if (origin.SequenceEqual(decrypted))
            {
                info.IsAuthenticated = true;
                code = CoreSecureErrorCode.Success;
            }
            else
            {
                code = CoreSecureErrorCode.VerificationError;
                info.EncryptedBytes = null; // the next response is checked against the original bytes again
            }

            Logger.Trace("HandleResponseMessage: IsAuthenticated? {0}", info.IsAuthenticated);
            var verify = new SecureVerifyMessage(CoreLocalDevice.Instance.ID, code, null);
            Context.SecureChannel.SendAsync(verify);
        }

        /// <summary>
        /// A Success code marks the context authenticated and raises PeerSecureVerifiedToken. Any
        /// other code raises PeerSecureChallengedToken again, so the challenge step can be
        /// repeated. Nothing happens when no SecurityInfo is set.
        /// </summary>
        internal void HandleVerifyMessage(SecureVerifyMessage verify)
        {
            var info = Context.SecurityInfo;
            if (info == null)
            {
                return;
            }

            if (verify.ErrorCode == CoreSecureErrorCode.Success)
            {
                info.IsAuthenticated = true;
                Messenger.Default.Send(Context, "PeerSecureVerifiedToken");
            }
            else
            {
                Messenger.Default.Send(Context, "PeerSecureChallengedToken");
            }
        }

        /// <summary>
        /// UserCanceled sets Rejected when this side initiated the connection; otherwise it sets
        /// Canceled and raises PeerSecureCanceledToken. Every exception message, whatever its code,
        /// closes the secure channel and removes the processor under the target device ID.
        /// </summary>
        internal void HandleExceptionMessage(SecureExceptionMessage message)
        {
            if (message.ErrorCode == CoreSecureErrorCode.UserCanceled)
            {
                if (Context.IsConnectionInitiator)
                {
                    Context.Status = CoreContextStatus.Rejected;
                }
                else
                {
                    Context.Status = CoreContextStatus.Canceled;
                    Messenger.Default.Send(Context, "PeerSecureCanceledToken");
                }
            }

            Context.SecureChannel.Close();
            SecureMessageProcessors.Remove(Context.TargetDevice.ID);
        }
    }
}
