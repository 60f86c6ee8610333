using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Norvomex.Bulletin;
using Xunit;

namespace Norvomex.Tests.Bulletin
{
    /// <summary>
    /// The bulletin library through its public manager, on a cache folder the test writes and a
    /// bulletin source the test serves on 127.0.0.1.
    /// </summary>
    public class BulletinManagerTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "bulletin-" + Guid.NewGuid().ToString("N"));

        public BulletinManagerTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "cache", "items", "A"));
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private void Write(string relativePath, string text)
        {
            File.WriteAllText(Path.Combine(_root, relativePath), text);
        }

        private static string Item(string guid, string filter)
        {
            return "<Item guid=\"" + guid + "\" modifytimes=\"1\"><Filter>" + filter + "</Filter></Item>";
        }

        [Fact]
        public void LoadKeepsTheBulletinsForThisPlatformAndDisposeSavesReadCounts()
        {
            Write("platform.xml", "<Platform><AppVersion>2.1.0.0</AppVersion><AppChannel>Store</AppChannel><OSVersion>10.0.1.0</OSVersion><OSLanguage>de</OSLanguage><OSRegion>1031</OSRegion></Platform>");
            Write(Path.Combine("cache", "list.xml"), "<List><Items>" +
                Item("A", "<AppVersionScopes><VersionScope minimum=\"2.0\" maximum=\"2.5\" /></AppVersionScopes><AppChannelScope><Channel>STORE</Channel></AppChannelScope><OSLanguageScope><Language>de</Language></OSLanguageScope><OSRegionScope><Region>1031</Region></OSRegionScope>") +
                Item("B", "<AppVersionScopes><VersionScope minimum=\"3.0\" /></AppVersionScopes>") +
                Item("C", "<OSVersionScopes><VersionScope maximum=\"6.3\" /></OSVersionScopes>") +
                Item("D", "<AppChannelScope><Channel>Beta</Channel></AppChannelScope>") +
                Item("E", "<OSLanguageScope><Language>fr</Language></OSLanguageScope>") +
                Item("F", "<OSRegionScope><Region>1033</Region></OSRegionScope>") +
                "</Items></List>");
            Write(Path.Combine("cache", "items", "A", "content.xml"), "<Content guid=\"A\" category=\"urgent\">" +
                "<Title><Resource language=\"en\" text=\"Hello\" /><Resource language=\"de\" text=\"Hallo\" /></Title>" +
                "<Paragraphs><Paragraph index=\"1\" image=\"pic.png\"><Description><Resource language=\"en\" text=\"Only English\" /></Description><More target=\"http://127.0.0.1/more\" /></Paragraph></Paragraphs>" +
                "<Action target=\"http://127.0.0.1/go\" /></Content>");
            Write(Path.Combine("cache", "history.xml"), "<History><Bulletins><Bulletin guid=\"A\" readtimes=\"2\" /></Bulletins></History>");

            var manager = BulletinManager.CreateInstance("http://127.0.0.1/bulletin", _root);
            var loaded = new BlockingCollection<BulletinLoadedEventArgs>();
            var historyUpdated = new BlockingCollection<BulletinHistoryUpdatedEventArgs>();
            manager.BulletinLoaded += (sender, e) => loaded.Add(e);
            manager.BulletinHistoryUpdated += (sender, e) => historyUpdated.Add(e);

            manager.Load();
            BulletinLoadedEventArgs first, last;
            Assert.True(loaded.TryTake(out first, 10000));
            Assert.True(loaded.TryTake(out last, 10000));
            Assert.Equal(1, first.TotalBulletinCount);
            Assert.Equal(1, last.LoadedBulletinCount);

            var bulletin = manager.Bulletins.Values.Single();
            Assert.Same(bulletin, last.LastLoadedBulletin);
            Assert.Equal("A", bulletin.Guid);
            Assert.Equal(BulletinCategory.Urgent, bulletin.Category);
            Assert.Equal("Hallo", bulletin.Title);
            Assert.Equal("Only English", bulletin.Paragraphs[1].Description);
            Assert.Equal(Path.Combine(_root, "cache", "items", "A", "pic.png"), bulletin.Paragraphs[1].Image);
            Assert.Equal(2, bulletin.ReadTimes);

            manager.UpdateHistory("A", 5);
            BulletinHistoryUpdatedEventArgs update;
            Assert.True(historyUpdated.TryTake(out update, 10000));
            Assert.Equal(2, update.OldReadTimes);
            Assert.Equal(5, update.NewReadTimes);

            manager.Dispose();
            var saved = XDocument.Load(Path.Combine(_root, "cache", "history.xml")).Descendants("Bulletin").Single();
            Assert.Equal("5", (string)saved.Attribute("readtimes"));
        }

        [Fact]
        public void ASecondDisposeIsHarmless()
        {
            var manager = BulletinManager.CreateInstance("http://127.0.0.1/bulletin", _root);
            manager.Dispose();
            manager.Dispose();
        }

        [Fact]
        public void UpdateRefusesAnUnsignedSourceAndReportsTheCheckAsFailed()
        {
            Directory.Delete(Path.Combine(_root, "cache"), true);
            var requests = new ConcurrentQueue<string>();
            var port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var flag = Encoding.UTF8.GetBytes("<Flag><LastUpdate index=\"1\" timestamp=\"now\" /></Flag>");
            ThreadPool.QueueUserWorkItem(state =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch { return; }
                    requests.Enqueue(context.Request.Url.PathAndQuery);
                    if (context.Request.Url.AbsolutePath == "/bulletin/flag.xml")
                    {
                        context.Response.OutputStream.Write(flag, 0, flag.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            });

            var updates = new BlockingCollection<BulletinUpdatedEventArgs>();
            var manager = BulletinManager.CreateInstance("http://127.0.0.1:" + port + "/bulletin", _root);
            manager.BulletinUpdated += (sender, e) => updates.Add(e);
            try
            {
                manager.Update();
                var seen = new List<BulletinUpdatedEventArgs>();
                BulletinUpdatedEventArgs e;
                while (updates.TryTake(out e, 20000))
                {
                    seen.Add(e);
                    if (BulletinManager.IsUpdateProcessFinished(e.TotalProgress)) { break; }
                }

                Assert.Contains(seen, u => u.Phase == BulletinUpdatePhase.Waiting && u.IsPhaseFinished && u.IsPhaseSuccessful);
                Assert.Contains(seen, u => u.Phase == BulletinUpdatePhase.Preparing && u.IsPhaseFinished && u.IsPhaseSuccessful);
                var end = seen.Last();
                Assert.Equal(BulletinUpdatePhase.Checking, end.Phase);
                Assert.True(end.IsPhaseFinished);
                Assert.False(end.IsPhaseSuccessful);
                Assert.Equal(100, end.TotalProgress);
                Assert.Equal(0, manager.UpdatesCount);
                Assert.StartsWith("/bulletin/flag.xml?timestamp=", requests.Single());
                Assert.True(File.Exists(Path.Combine(_root, "platform.xml")));
                Assert.False(File.Exists(Path.Combine(_root, "cache", "flag.xml")));
            }
            finally
            {
                manager.Dispose();
                listener.Stop();
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
