using System;
using System.IO;
using System.Linq;
using System.Text;
using Norvomex.Foundation.Core;
using Norvomex.Tests.FoundationCore;
using Xunit;

namespace Norvomex.Tests.FoundationChannels
{
    /// <summary>
    /// Peer "pc-b" owns the fixed ports (55283, 25999); peer "pc-a" connects to it on 127.0.0.1
    /// and serves its files on 2999, from which pc-b downloads them.
    /// </summary>
    public sealed class TwoPeers : IDisposable
    {
        public TwoPeers()
        {
            Root = Path.Combine(Path.GetTempPath(), "norvomex-channels-" + Guid.NewGuid().ToString("N"));
            B = ChannelPeer.Create("pc-b");
            B.Start("pc-b", "pc-b", Path.Combine(Root, "b"), "right");
            // pc-b's listeners bind on pool threads, so pc-a starts only once both answer;
            // otherwise pc-a may take a fixed port first. Each port is probed until it answers
            // once, since every answered probe holds a channel in pc-b.
            CoreManagerTests.WaitFor(() => CoreManagerTests.CanConnect(CoreManager.UnsecurePort), 20000);
            CoreManagerTests.WaitFor(() => CoreManagerTests.CanConnect(CoreManager.SecurePort), 20000);
            A = ChannelPeer.Create("pc-a");
            A.Start("pc-a", "pc-a", Path.Combine(Root, "a"), null);
        }

        public string Root { get; private set; }

        public ChannelPeer A { get; private set; }

        public ChannelPeer B { get; private set; }

        public void Dispose()
        {
            A.Close();
            B.Close();
        }
    }

    [Collection("FoundationPorts")]
    public partial class TwoPeerTests : IClassFixture<TwoPeers>
    {
        private readonly TwoPeers peers;

        public TwoPeerTests(TwoPeers peers)
        {
            this.peers = peers;
        }

        [Fact]
        public void PlainConnectSendsFilesAndAFolderWithResumeAndNameClash()
        {
            string source = Directory.CreateDirectory(Path.Combine(peers.Root, "plain")).FullName;
            string clash = Write(Path.Combine(source, "clash.txt"), 3000);
            string resume = Write(Path.Combine(source, "resume.bin"), 200000);
            string folder = Path.Combine(source, "album");
            string inner = Write(Path.Combine(folder, "sub", "inner.dat"), 70000);
            Directory.CreateDirectory(Path.Combine(folder, "empty"));

            // pc-b already holds a different clash.txt and the first half of resume.bin.
            string received = Path.Combine(peers.B.SavePath, "pc-a", "file");
            Directory.CreateDirectory(received);
            File.WriteAllText(Path.Combine(received, "clash.txt"), "kept");
            File.WriteAllBytes(Path.Combine(received, "resume.bin.download"), File.ReadAllBytes(resume).Take(100000).ToArray());

            int a = peers.A.Log.Length, b = peers.B.Log.Length;
            Connect(false);
            try
            {
                peers.A.Send(clash, resume, folder);

                Expect(peers.B, b, "item clash (1).txt Transferred", "item resume.bin Transferred", "item album Transferred");
                Expect(peers.A, a, "item clash.txt Transferred", "item resume.bin Transferred", "item album Transferred");
            }
            finally
            {
                Disconnect();
            }

            Assert.Equal("kept", File.ReadAllText(Path.Combine(received, "clash.txt")));
            Assert.Equal(File.ReadAllBytes(clash), File.ReadAllBytes(Path.Combine(received, "clash (1).txt")));
            Assert.Equal(File.ReadAllBytes(resume), File.ReadAllBytes(Path.Combine(received, "resume.bin")));
            string album = Directory.GetDirectories(peers.B.SavePath, "album", SearchOption.AllDirectories).Single();
            Assert.Equal(File.ReadAllBytes(inner), File.ReadAllBytes(Path.Combine(album, "sub", "inner.dat")));
            Assert.True(Directory.Exists(Path.Combine(album, "empty")));
        }

        [Fact]
        public void FoldersWithoutASessionIDAllArrive()
        {
            string first = Path.GetDirectoryName(Write(Path.Combine(peers.Root, "nosession", "first", "one.dat"), 1000));
            string second = Path.GetDirectoryName(Write(Path.Combine(peers.Root, "nosession", "second", "two.dat"), 2000));
            int b = peers.B.Log.Length;
            Connect(false);
            try
            {
                peers.A.SendFoldersWithoutSession(first, second);
                Expect(peers.B, b, "item first Transferred", "item second Transferred");
            }
            finally
            {
                Disconnect();
            }
        }

        [Fact]
        public void SecurePairingRefusesAWrongPassphraseThenPairsAndSendsEncrypted()
        {
            string file = Write(Path.Combine(peers.Root, "secret.bin"), 150000);
            peers.A.Answer("wrong", "right");
            int a = peers.A.Log.Length, b = peers.B.Log.Length;

            Connect(true);
            try
            {
                Assert.Equal(2, peers.A.Log.Skip(a).Count(e => e == "challenged"));
                peers.A.Send(file);
                Expect(peers.B, b, "item secret.bin Transferred");
            }
            finally
            {
                Disconnect();
            }

            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(peers.B.SavePath, "pc-a", "file", "secret.bin")));
        }

        [Fact]
        public void DownloadServletServesRangesAndRefusesBadOnes()
        {
            string file = Path.Combine(peers.Root, "range.txt");
            Directory.CreateDirectory(peers.Root);
            File.WriteAllText(file, "0123456789");
            string url = "/download?metadatatype=file&metadataid=x&filetype=raw&recordid=" + peers.A.Offer(file);

            Assert.Equal("206 bytes 2-5/10 2345", Get(url, "bytes=2-5"));
            Assert.StartsWith("416 ", Get(url, "bytes=5-2"));
            Assert.StartsWith("404 ", Get(url.Replace("recordid=", "recordid=0"), null));
            Assert.Equal("200  0123456789", Get(url, null));
        }

        private void Connect(bool secured)
        {
            int a = peers.A.Log.Length, b = peers.B.Log.Length;
            peers.A.Connect("pc-b", secured);
            Expect(peers.A, a, "context Connected");
            Expect(peers.B, b, "requested", "context Connected");
        }

        private void Disconnect()
        {
            int b = peers.B.Log.Length;
            peers.A.Disconnect();
            Expect(peers.B, b, "context Disconnected");
        }

        /// <summary>
        /// Waits for the entries to appear in the peer's log after the first skip entries.
        /// </summary>
        private static void Expect(ChannelPeer peer, int skip, params string[] entries)
        {
            bool found = CoreManagerTests.WaitFor(() => entries.All(peer.Log.Skip(skip).Contains), 20000);
            Assert.True(found, string.Join(" | ", peer.Log.Skip(skip)));
        }

        private static string Write(string path, int length)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var data = new byte[length];
            new Random(length).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// A raw GET on 127.0.0.1:2999: the status code, the Content-Range value and the body.
        /// </summary>
        internal static string Get(string pathAndQuery, string range)
        {
            using (var client = new System.Net.Sockets.TcpClient("127.0.0.1", 2999))
            {
                var stream = client.GetStream();
                string request = "GET " + pathAndQuery + " HTTP/1.1\r\nHost: 127.0.0.1\r\n" + (range == null ? string.Empty : "Range: " + range + "\r\n") + "\r\n";
                byte[] bytes = Encoding.ASCII.GetBytes(request);
                stream.Write(bytes, 0, bytes.Length);
                string response = new StreamReader(stream, Encoding.ASCII).ReadToEnd();
                int split = response.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                string[] head = response.Substring(0, split).Split(new[] { "\r\n" }, StringSplitOptions.None);
                string contentRange = head.Where(h => h.StartsWith("Content-Range:")).Select(h => h.Substring(14).Trim()).FirstOrDefault();
                return head[0].Split(' ')[1] + " " + contentRange + " " + response.Substring(split + 4);
            }
        }
    }
}
