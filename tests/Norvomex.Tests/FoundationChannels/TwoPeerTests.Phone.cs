using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Norvomex.Foundation.Channels;
using Norvomex.Foundation.Channels.UnsecureProtocol;
using Norvomex.Foundation.Core;
using Norvomex.Tests.FoundationCore;
using Xunit;

namespace Norvomex.Tests.FoundationChannels
{
    /// <summary>
    /// The jobs a connected phone drives. Remote view: pc-a is the PC, since it serves on 2999,
    /// and pc-b asks as the phone. Photo show: pc-b is the PC, and the phone is this test, which
    /// connects with an Android presence naming the port it serves its photos on.
    /// </summary>
    public partial class TwoPeerTests
    {
        [Fact]
        public void RemoteViewListsAndServesThePcFilesOnlyOnceTheUserAllows()
        {
            string folder = Directory.CreateDirectory(Path.Combine(peers.Root, "browsed", "sub")).Parent.FullName;
            string file = Path.Combine(folder, "shown.txt");
            File.WriteAllText(file, "remote view");
            File.WriteAllText(Path.Combine(folder, ".hidden"), "hidden");
            string download = "/download?metadatatype=file&metadataid=" + Uri.EscapeDataString(file) + "&filetype=raw";

            Connect(false);
            try
            {
                int a = peers.A.Log.Length;
                peers.B.RequestRemoteView();
                Expect(peers.A, a, "remote view requested");
                Assert.StartsWith("404 ", Get(download, null));

                peers.A.AllowRemoteView();
                string listing = Get("/list?path=" + Uri.EscapeDataString(folder), null);
                Assert.StartsWith("200  ", listing);
                JObject json = JObject.Parse(listing.Substring(5));
                Assert.Equal(new[] { "sub" }, json["containers"].Select(f => (string)f["name"]));
                Assert.Equal(new[] { "shown.txt" }, json["items"].Select(f => (string)f["name"]));
                Assert.Equal("200  remote view", Get(download, null));
            }
            finally
            {
                Disconnect();
            }
        }

        [Fact]
        public void PhotoShowFetchesTheShownPhotoAndTheOthersThumbnailsFromThePhone()
        {
            string[] names = Enumerable.Range(0, 3).Select(i => i + "-" + Guid.NewGuid().ToString("N") + ".jpg").ToArray();
            byte[][] photos = names.Select((name, i) => File.ReadAllBytes(Write(Path.Combine(peers.Root, "phone", name), 9000 + i))).ToArray();
            byte[][] thumbnails = names.Select((name, i) => File.ReadAllBytes(Write(Path.Combine(peers.Root, "phone", "t" + name), 500 + i))).ToArray();

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            new Thread(() => Serve(server, names, photos, thumbnails)) { IsBackground = true }.Start();

            int b = peers.B.Log.Length;
            var phone = new CommandChannel(new TcpClient("127.0.0.1", CoreManager.UnsecurePort));
            var presence = new PresenceMessage(new CoreDevice { ID = "pc-b" }, true, PresenceStatus.SEND)
            {
                SourceDeviceID = "phone",
                DeviceName = "phone",
                DeviceModel = "phone",
                DeviceCategory = "phone",
                DeviceType = "android",
                OSType = "android",
                Port = port.ToString()
            };
            try
            {
                phone.SendAsync(presence);
                Expect(peers.B, b, "requested", "context Connected");

                phone.SendAsync(Show(names, photos, 0, Command.PLAY));
                Expect(peers.B, b, "browse True", "shown " + names[0]);
                string playTo = Path.Combine(ConfigurationManager.DataLocation, "PlayTo");
                Fetched(Path.Combine(playTo, names[0]), photos[0]);
                Fetched(Path.Combine(ConfigurationManager.ThumbnailsLocation, names[1]), thumbnails[1]);
                Fetched(Path.Combine(ConfigurationManager.ThumbnailsLocation, names[2]), thumbnails[2]);

                phone.SendAsync(Show(names, photos, 1, Command.NEXT));
                Expect(peers.B, b, "shown " + names[1]);
                Fetched(Path.Combine(playTo, names[1]), photos[1]);

                phone.SendAsync(Show(names, photos, 1, Command.ESCAPE));
                Expect(peers.B, b, "browse False");
            }
            finally
            {
                presence.IsOnline = false;
                phone.SendAsync(presence);
                Expect(peers.B, b, "context Disconnected");
                phone.Close();
                server.Close();
            }
        }

        /// <summary>
        /// A control message of the photo show, sent as the phone.
        /// </summary>
        private static ControlMessage Show(string[] names, byte[][] photos, int shown, Command command)
        {
            var content = new ControlPhotoMessageContent
            {
                Type = "photo",
                PlayIndex = shown,
                Count = names.Length,
                EndIndex = names.Length - 1,
                Items = names.Select((name, i) => new PhotoItem { FileType = "photo", FileID = name, Name = name, RawName = name, HasThumbnail = true, Size = photos[i].Length }).ToList()
            };
            return new ControlMessage(new CoreDevice { ID = "pc-b" }, content, command) { SourceDeviceID = "phone" };
        }

        /// <summary>
        /// The phone's /download: the photo named by metadataid, raw or as its thumbnail.
        /// </summary>
        private static void Serve(HttpListener server, string[] names, byte[][] photos, byte[][] thumbnails)
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = server.GetContext();
                    int index = Array.IndexOf(names, context.Request.QueryString["metadataid"]);
                    byte[] body = context.Request.QueryString["filetype"] == "raw" ? photos[index] : thumbnails[index];
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (HttpListenerException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private static void Fetched(string path, byte[] expected)
        {
            Assert.True(CoreManagerTests.WaitFor(() => File.Exists(path), 20000), path);
            Assert.Equal(expected, File.ReadAllBytes(path));
        }
    }
}
