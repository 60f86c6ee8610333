using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Norvomex.Foundation.Channels.UnsecureProtocol;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Servlets;

namespace Norvomex.Tests.FoundationChannels
{
    /// <summary>
    /// One Norvomex peer (CoreManager and its singletons) in an AppDomain of its own, as a client
    /// program would drive it: it accepts every request, answers challenges with the passphrases
    /// it is given, allows remote view when told to, and logs what it hears. The first peer
    /// started owns the fixed listening ports; the other one connects to it on 127.0.0.1.
    /// </summary>
    public sealed class ChannelPeer : MarshalByRefObject
    {
        private readonly List<string> log = new List<string>();
        private readonly Queue<string> answers = new Queue<string>();
        private string challenge;
        private CoreContext context;
        private CoreContext remoteView;

        public static ChannelPeer Create(string name)
        {
            AppDomain domain = AppDomain.CreateDomain(name + Guid.NewGuid().ToString("N"), null, AppDomain.CurrentDomain.SetupInformation);
            return (ChannelPeer)domain.CreateInstanceAndUnwrap(typeof(ChannelPeer).Assembly.FullName, typeof(ChannelPeer).FullName);
        }

        public string SavePath { get; private set; }

        public string[] Log
        {
            get { lock (log) { return log.ToArray(); } }
        }

        public void Start(string id, string name, string savePath, string passphrase)
        {
            CoreLocalDevice.Instance.ID = id;
            CoreLocalDevice.Instance.Name = name;
            CoreLocalDevice.Instance.Model = name;
            ConfigurationManager.CurrentConfiguration.SavePath = SavePath = savePath;
            challenge = passphrase;

            CoreManager core = CoreManager.Instance;
            core.PeerRequested += c => { context = c; Watch(c); Add("requested"); core.BeginAccept(c, null, null); };
            core.RemoteViewRequested += c => { remoteView = c; Add("remote view requested"); };
            core.BrowseImagesRequested += open => Add("browse " + open);
            core.BrowseImagesIndexChanged += (c, photo) => Add("shown " + photo.Name);
            core.PeerSecureRequested += c => { Add("secure-requested"); core.BeginSecureChallenge(c, challenge, null, null); };
            core.PeerSecureChallenged += c =>
            {
                Add("challenged");
                lock (answers)
                {
                    if (answers.Count > 0)
                    {
                        core.BeginSecureResponse(c, answers.Dequeue(), null, null);
                    }
                }
            };
            core.ItemStatusChanged += (item, status) => Add("item " + item.Name + " " + status);
        }

        public void Answer(params string[] passphrases)
        {
            lock (answers)
            {
                passphrases.ToList().ForEach(answers.Enqueue);
            }
        }

        public void Connect(string targetId, bool secured)
        {
            var device = new CoreDevice
            {
                ID = targetId,
                Name = targetId,
                IsSecured = secured,
                DownloadPort = "2999",
                CurrentEndPoint = new CoreEndPoint(new IPEndPoint(IPAddress.Loopback, 55526))
            };
            context = CoreManager.Instance.Initialize(device);
            Watch(context);
            CoreManager.Instance.BeginConnect(context, null, null);
        }

        public void Send(params string[] paths)
        {
            var items = paths.Select(path => Directory.Exists(path)
                ? (CoreItemInfo)new CoreDirectoryInfo(path, true) { ShareType = CoreShareType.Send }
                : new CoreFileInfo(path) { ShareType = CoreShareType.Send, Length = new FileInfo(path).Length });
            var list = items.ToList();
            list.ForEach(item => item.Context = context);
            list.OfType<CoreDirectoryInfo>().ToList().ForEach(d => d.Length = d.ActualLength);
            CoreManager.Instance.EndSend(CoreManager.Instance.BeginSend(context, list, null, null));
        }

        /// <summary>
        /// Sends folders in one folder message whose contents carry no session ID, as a phone does.
        /// </summary>
        public void SendFoldersWithoutSession(params string[] paths)
        {
            var session = new CoreSession(context, Guid.NewGuid().ToString("N"), paths.Length);
            context.OutgoingSessions.Add(session);
            var folders = paths.Select(path => new CoreDirectoryInfo(path, true) { ShareType = CoreShareType.Send, Status = CoreItemStatus.Pending, Context = context, Session = session }).ToList();
            folders.ForEach(d => { d.Length = d.ActualLength; session.AddItem(d); });
            HttpServerStarter.Instance.Start();
            context.CommandChannel.SendAsync(new FolderMessage(context.TargetDevice, folders.Select(d => d.ToFolderMessageContent(null))));
        }

        /// <summary>
        /// Asks the connected peer to let this one browse its files, as a phone does.
        /// </summary>
        public void RequestRemoteView()
        {
            var content = new ControlMessageContent { Permit = 1, Type = ControlMessageContent.FileType };
            context.CommandChannel.SendAsync(new ControlMessage(context.TargetDevice, content, Command.REQUEST_PERMIT));
        }

        /// <summary>
        /// The user's yes to the last remote-view request, as the client's prompt hands it on.
        /// </summary>
        public void AllowRemoteView()
        {
            CoreManager.Instance.EndAllowRemoteView(CoreManager.Instance.BeginAllowRemoteView(remoteView, null, null));
        }

        public void Disconnect()
        {
            CoreManager.Instance.EndDisconnect(CoreManager.Instance.BeginDisconnect(context, null, null));
        }

        /// <summary>
        /// Offers one file on the HTTP server as if it had been sent to a connected peer on
        /// 127.0.0.1, and returns the record ID to ask for.
        /// </summary>
        public string Offer(string path)
        {
            var offer = new CoreContext
            {
                TargetDevice = new CoreDevice { ID = "probe", CurrentEndPoint = new CoreEndPoint(new IPEndPoint(IPAddress.Loopback, 1)) },
                Status = CoreContextStatus.Connected
            };
            var file = new CoreFileInfo(path) { Length = new FileInfo(path).Length };
            var session = new CoreSession(offer, Guid.NewGuid().ToString("N"), 1);
            session.AddItem(file);
            file.Session = session;
            file.Context = offer;
            offer.OutgoingSessions.Add(session);
            HttpServerStarter.Instance.Start();
            return file.ID;
        }

        public void Close()
        {
            CoreManager.Instance.Close();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private void Watch(CoreContext watched)
        {
            watched.ContextStatusChanged += (c, status) => Add("context " + status);
        }

        private void Add(string entry)
        {
            lock (log)
            {
                log.Add(entry);
            }
        }
    }
}
