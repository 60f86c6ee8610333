namespace Norvomex.Examples.FoundationPeer
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Norvomex.Foundation.Core;
    using Norvomex.Foundation.Discovery;
    using Norvomex.Foundation.Interface;

    /// <summary>
    /// A console peer that drives Foundation as the first-generation client's view models do: it
    /// starts CoreManager and LANDiscovery, prints the peers it finds, connects to the named peer
    /// (pairing with the passphrase when the peer is secured), sends the given files and folders
    /// once connected, accepts the first incoming request and prints every item's status.
    /// Usage: FoundationPeer name saveFolder [--connect peerName] [--passphrase text] [file|folder ...]
    /// With a passphrase this device is secured, and the passphrase answers the peer's challenge.
    /// A line or end of input on stdin disconnects and closes the core.
    /// </summary>
    internal static class Program
    {
        private static readonly object SyncRoot = new object();

        private static readonly List<string> Paths = new List<string>();

        private static ISharable share;

        private static CoreContext current;

        private static string peerName;

        private static string passphrase;

        private static bool connectStarted;

        private static bool sent;

        private static int challenges;

        private static int Main(string[] args)
        {
            for (int i = 2; i < args.Length; i++)
            {
                if (args[i] == "--connect" && i + 1 < args.Length)
                    peerName = args[++i];
                else if (args[i] == "--passphrase" && i + 1 < args.Length)
                    passphrase = args[++i];
                else
                    Paths.Add(Path.GetFullPath(args[i]));
            }
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: FoundationPeer name saveFolder [--connect peerName] [--passphrase text] [file|folder ...]");
                return 1;
            }

            // The settings the Settings window saves: name, save folder and secure mode.
            CoreLocalDevice.Instance.Name = args[0];
            CoreLocalDevice.Instance.IsSecured = passphrase != null;
            ConfigurationManager.CurrentConfiguration.SavePath = Path.GetFullPath(args[1]);
            ConfigurationManager.Save();

            // ShareViewModel's handlers on ISharable.
            share = CoreManager.Instance;
            share.PeerRequested += OnPeerRequested;
            share.PeerSecureRequested += OnPeerSecureRequested;
            share.PeerSecureChallenged += OnPeerSecureChallenged;
            share.PeerSecureCanceled += context => Print("pairing cancelled by {0}", context.TargetDevice.Name);
            share.ItemStatusChanged += (item, status) => Print("{0} {1}: {2}", item.ShareType == CoreShareType.Send ? "send" : "receive", item.Name, status);
            share.TCPListenerPortOccupiedReported += port => Print("port {0} is already in use", port);

            // DiscoverViewModel's handler and its EnableDiscover(true).
            IDiscovery discovery = LANDiscovery.Instance;
            discovery.DeviceStatusChanged += OnDeviceStatusChanged;
            discovery.StartBroadcast();
            discovery.StartSearch();
            discovery.StartListen();
            Print("started as {0} (secured: {1}), saving to {2}", args[0], CoreLocalDevice.Instance.IsSecured, ConfigurationManager.CurrentConfiguration.SavePath);

            Console.In.ReadLine();

            // ShareViewModel.Cleanup: disconnect a live session, then close the core.
            try
            {
                CoreContext context = current;
                if (context != null)
                    share.EndDisconnect(share.BeginDisconnect(context, null, null));
                share.Close();
            }
            catch (Exception ex)
            {
                Print("close: {0}", ex.Message);
            }
            Print("closed");
            // Under Mono the discovery listener, blocked in its receive, can hold up the runtime's
            // shutdown after Main returns; exiting ends it as a Windows process exit does.
            Environment.Exit(0);
            return 0;
        }

        private static void Print(string format, params object[] args)
        {
            Console.WriteLine("{0:HH:mm:ss} [{1}] {2}", DateTime.Now, CoreLocalDevice.Instance.Name, string.Format(format, args));
        }

        private static void OnDeviceStatusChanged(CoreDevice device, CoreDeviceStatus status)
        {
            CoreContext context;
            Print("peer {0} ({1}): {2}", device.Name, device.CurrentEndPoint != null ? device.CurrentEndPoint.EndPoint.Address : null, status);
            lock (SyncRoot)
            {
                if (status != CoreDeviceStatus.Online || device.Name != peerName || current != null || connectStarted)
                    return;
                // ShareViewModel.DeviceConnect, for a device found on the LAN.
                connectStarted = true;
                device.IsPCLAN = true;
                context = share.Initialize(device);
                SetCurrent(context);
            }
            Print("connecting to {0}", device.Name);
            share.BeginConnect(context, null, null);
        }

        private static void OnPeerRequested(CoreContext context)
        {
            lock (SyncRoot)
            {
                // One session at a time: another peer is rejected.
                if (current != null && current != context)
                {
                    Print("rejecting {0}: busy", context.TargetDevice.Name);
                    share.BeginReject(context, null, null);
                    return;
                }
                SetCurrent(context);
            }
            // The user accepts the request.
            Print("accepting {0}", context.TargetDevice.Name);
            share.BeginAccept(context, null, null);
        }

        private static void OnPeerSecureRequested(CoreContext context)
        {
            lock (SyncRoot)
            {
                if (current != null)
                {
                    share.BeginSecureCancel(context, null, null);
                    return;
                }
                SetCurrent(context);
            }
            // The user sets the local passphrase (or cancels without one).
            Print("{0} asks to pair", context.TargetDevice.Name);
            if (passphrase != null)
                share.BeginSecureChallenge(context, passphrase, null, null);
            else
                share.BeginSecureCancel(context, null, null);
        }

        private static void OnPeerSecureChallenged(CoreContext context)
        {
            // The user enters the peer's passphrase. A second challenge means the peer refused
            // it; with no other passphrase to try, the user cancels.
            if (passphrase == null || ++challenges > 1)
            {
                Print("{0} by {1}; cancelling", passphrase == null ? "passphrase asked" : "passphrase refused", context.TargetDevice.Name);
                share.BeginSecureCancel(context, null, null);
                return;
            }
            Print("answering the challenge of {0}", context.TargetDevice.Name);
            share.BeginSecureResponse(context, passphrase, asyncResult =>
            {
                if (!share.EndSecureResponse(asyncResult))
                    OnPeerSecureChallenged(context);
            }, null);
        }

        private static void SetCurrent(CoreContext context)
        {
            if (current != null)
            {
                current.ContextStatusChanged -= OnContextStatusChanged;
                current.ItemListReceived -= OnItemListReceived;
            }
            current = context;
            if (current != null)
            {
                current.ContextStatusChanged += OnContextStatusChanged;
                current.ItemListReceived += OnItemListReceived;
            }
        }

        private static void OnContextStatusChanged(CoreContext context, CoreContextStatus status)
        {
            Print("session with {0}: {1}", context.TargetDevice.Name, status);
            switch (status)
            {
                case CoreContextStatus.Connected:
                    SendOnce(context);
                    break;
                case CoreContextStatus.Disconnected:
                case CoreContextStatus.Rejected:
                case CoreContextStatus.Canceled:
                case CoreContextStatus.Failed:
                    lock (SyncRoot)
                    {
                        if (current == context)
                            SetCurrent(null);
                    }
                    break;
            }
        }

        private static void OnItemListReceived(CoreContext context, IEnumerable<CoreItemInfo> items)
        {
            foreach (CoreItemInfo item in items)
                Print("incoming {0} from {1}: {2} ({3} bytes)", item.Type, context.TargetDevice.Name, item.Name, item.Length);
        }

        /// <summary>
        /// Sends the command-line paths, built as StringConverterToCoreItemInfo builds dropped
        /// files, through the SendFilesToken handler's calls.
        /// </summary>
        private static void SendOnce(CoreContext context)
        {
            lock (SyncRoot)
            {
                if (sent || Paths.Count == 0)
                    return;
                sent = true;
            }
            var items = new List<CoreItemInfo>();
            foreach (string path in Paths)
            {
                if (File.Exists(path))
                {
                    var file = new CoreFileInfo(path) { ShareType = CoreShareType.Outbound, Length = new FileInfo(path).Length };
                    file.FileType = file.IsImage ? CoreFileType.Picture : file.IsAudio ? CoreFileType.Music : file.IsVideo ? CoreFileType.Video : CoreFileType.Other;
                    items.Add(file);
                }
                else if (Directory.Exists(path))
                {
                    var folder = new CoreDirectoryInfo(path, true) { ShareType = CoreShareType.Outbound };
                    folder.Length = folder.ActualLength;
                    items.Add(folder);
                }
            }
            foreach (CoreItemInfo item in items)
            {
                item.Context = context;
                Print("sending {0} ({1} bytes)", item.Name, item.Length);
            }
            share.BeginSend(context, items, asyncResult =>
            {
                try
                {
                    share.EndSend(asyncResult);
                }
                catch (Exception ex)
                {
                    Print("send failed: {0}", ex.Message);
                }
            }, null);
        }
    }
}
