using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Norvomex.Foundation.Channels;
using Norvomex.Foundation.Channels.SecureProtocol;
using Norvomex.Foundation.Channels.UnsecureProtocol;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Download;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.HttpServer;
using Norvomex.Foundation.Security;
using Xunit;

namespace Norvomex.Tests.FoundationChannels
{
    public class ProtocolTests
    {
        [Fact]
        public void CommandChannelFramesJsonAndSkipsABodyThatIsNotJson()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var sender = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            var received = new System.Collections.Concurrent.BlockingCollection<Message>();
            var channel = new CommandChannel(listener.AcceptTcpClient());
            channel.MessageReceived += (s, e) => received.Add(e.Message);
            try
            {
                var content = new SkipMessageContent { ID = "record-1", IsCollection = true, Path = "a b" };
                byte[] frame = new GeneralPacket(new SkipMessage(new CoreDevice { ID = "peer" }, content)).ToBytes();
                PacketHeader header = PacketHeader.Parse(frame.Take(PacketHeader.Length).ToArray());
                Assert.Equal(PacketType.General, header.Type);
                Assert.Equal(frame.Length - PacketHeader.Length, header.BodyLength);

                byte[] garbage = Encoding.UTF8.GetBytes("not json");
                byte[] bad = new PacketHeader { Version = 1, Type = PacketType.General, BodyLength = garbage.Length }.ToBytes().Concat(garbage).ToArray();
                sender.Client.Send(bad.Concat(frame).ToArray());

                Message message;
                Assert.True(received.TryTake(out message, 5000));
                SkipMessage skip = SkipMessage.CreateFormMessageBase(message);
                Assert.Equal("content_item_exist", message.MessageType);
                Assert.Equal("record-1", skip.MessageContent.ID);
                Assert.Equal("a b", skip.MessageContent.Path);

                // The peer closing the connection faults the channel at once, not after the timeout.
                var faulted = new ManualResetEvent(false);
                channel.Faulted += (s, e) => faulted.Set();
                sender.Close();
                Assert.True(faulted.WaitOne(5000));
            }
            finally
            {
                channel.Close();
                sender.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void ContextClosesTheChannelItReplacesFromAnotherAddress()
        {
            var listener = new TcpListener(IPAddress.Any, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var oldPeer = new TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0));
            oldPeer.Connect(IPAddress.Loopback, port);
            var oldChannel = new CommandChannel(listener.AcceptTcpClient());
            var newPeer = new TcpClient("127.0.0.1", port);
            var newChannel = new CommandChannel(listener.AcceptTcpClient());
            SynchronizationContext current = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            var context = new CoreContext();
            SynchronizationContext.SetSynchronizationContext(current);
            try
            {
                context.CommandChannel = oldChannel;
                context.CommandChannel = newChannel;

                // The old connection then breaks, and its next send fails; the context now lives
                // on the new one.
                oldPeer.LingerState = new LingerOption(true, 0);
                oldPeer.Close();
                Thread.Sleep(200);
                oldChannel.SendAsync(new SkipMessage(new CoreDevice { ID = "peer" }, new SkipMessageContent { ID = "record-1" }));
                Thread.Sleep(1000);

                Assert.Equal(CoreContextStatus.Connecting, context.Status);
            }
            finally
            {
                context.UnregisterHandlers();
                oldChannel.Close();
                newChannel.Close();
                newPeer.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void PacketHeaderParsesOnlySixBytes()
        {
            Assert.Throws<ArgumentException>(() => PacketHeader.Parse(new byte[7]));
        }

        [Fact]
        public void VerifyAndChallengeMessagesRoundTripWholeFields()
        {
            var verify = (SecureVerifyMessage)Parse(new SecureVerifyMessage("peer-id", CoreSecureErrorCode.VerificationError, "okay-reason").ToBytes());
            Assert.Equal("okay-reason", verify.Reason);
            Assert.Equal(CoreSecureErrorCode.VerificationError, verify.ErrorCode);
            Assert.Equal("Success", ((SecureVerifyMessage)Parse(new SecureVerifyMessage("p", CoreSecureErrorCode.Success).ToBytes())).Reason);

            var challenge = (SecureChallengeMessage)Parse(new SecureChallengeMessage("peer-id", "name", CoreAvatar.Boy, 77, new byte[] { 1, 2, 3 }).ToBytes());
            Assert.Equal(new object[] { "peer-id", "name", CoreAvatar.Boy, 77L }, new object[] { challenge.ID, challenge.Name, challenge.Avatar, challenge.SessionID });
            Assert.Equal(new byte[] { 1, 2, 3 }, challenge.CryptoCode);
        }

        [Fact]
        public void SecureStreamDecryptsAResumedBodyWrittenByThePeer()
        {
            var challenger = new SecurityInfo(SecurityInfoStage.Prepare) { Passphrase = "pass".ToSecureString() };
            var responder = new SecurityInfo(SecurityInfoStage.Response) { SessionID = challenger.SessionID, Passphrase = "pass".ToSecureString() };
            byte[] plain = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();

            var served = new SecureStream(new MemoryStream(plain), challenger);
            served.Seek(300, SeekOrigin.Begin);
            var wire = new byte[700];
            Assert.Equal(700, served.Read(wire, 0, 700));
            Assert.NotEqual(plain.Skip(300).ToArray(), wire);

            var file = new MemoryStream();
            file.Write(plain, 0, 300);
            var written = new SecureStream(file, responder);
            written.Write(wire, 0, 500);
            written.Write(wire, 500, 200);
            Assert.Equal(plain, file.ToArray());
        }

        [Theory]
        [InlineData("bytes=0-99", 1000, "bytes 0-99/1000")]
        [InlineData("bytes=500-", 1000, "bytes 500-999/1000")]
        [InlineData("bytes=-100", 1000, "bytes 900-999/1000")]
        [InlineData("bytes=900-5000", 1000, "bytes 900-999/1000")]
        [InlineData("bytes=9-3", 1000, null)]
        [InlineData("items=0-1", 1000, null)]
        [InlineData("bytes=x-1", 1000, null)]
        public void HttpRangeParsesAndResolvesAgainstTheFileLength(string header, long length, string expected)
        {
            HttpRange range;
            bool parsed = HttpRange.TryParse(header, out range);
            Assert.Equal(expected != null, parsed && !HttpRange.IsEmpty(range));
            if (parsed)
            {
                Assert.Equal(expected, HttpRange.GetResponseRangeBy(range, length).GetContentRangeString(length));
            }
        }

        [Fact]
        public void MultipartDownloadHasNoEmptyPartAtAnExactMultiple()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "big.bin");
            Assert.Equal(2, new HttpMultipartDownloadState(new CoreFileInfo(path) { Length = 2 * HttpMultipartDownloadState.PartSize }).PartCount);
            Assert.Equal(3, new HttpMultipartDownloadState(new CoreFileInfo(path) { Length = 2 * HttpMultipartDownloadState.PartSize + 1 }).PartCount);
        }

        [Fact]
        public void DownloadWithoutAContentLengthKeepsTheWholeBody()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var body = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var reader = new StreamReader(client.GetStream());
                    while (reader.ReadLine().Length > 0) { }
                    var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nConnection: close\r\n\r\n");
                    client.GetStream().Write(head.Concat(body).ToArray(), 0, head.Length + body.Length);
                }
            });
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var state = new HttpDownloadState(new CoreFileInfo(Path.Combine(folder, "a.bin")) { Length = body.Length, Context = new CoreContext() });
            var downloader = new HttpDownloader();
            bool stopped = false;
            downloader.DownloadStopping += s => stopped = true;

            downloader.BeginDownload(new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/a"), state);
            downloader.EndDownload(downloader.AsyncResult);
            listener.Stop();
            Assert.True(stopped);
            Assert.Equal(body, File.ReadAllBytes(state.TempFile));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void MultipartResumeRemovesOnlyItsOwnPartFiles()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string path = Path.Combine(folder, "big.bin"), other = Path.Combine(folder, "other.bin.part1.download");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(path + ".download", new byte[0]);
            File.WriteAllBytes(path + ".part1.download", new byte[1]);
            File.WriteAllBytes(other, new byte[1]);

            new HttpMultipartDownloadState(new CoreFileInfo(path) { Length = 2 * HttpMultipartDownloadState.PartSize });
            Assert.False(File.Exists(path + ".part1.download"));
            Assert.True(File.Exists(other));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ServerAnswers404ToAnUnhandledPathAndStopsCleanly()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new Server(new IPEndPoint(IPAddress.Loopback, port));
            string body = null;
            server.RequestReceived += (s, context) =>
            {
                if (context.Request.InputStream != null)
                    body = new StreamReader(context.Request.InputStream).ReadToEnd();
            };
            server.Start();

            using (var client = new WebClient())
            {
                var error = Assert.Throws<WebException>(() => client.DownloadString("http://127.0.0.1:" + port + "/nothing?a=1"));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
            }

            // A body that arrives with the headers, in one segment, reaches the handler whole. A
            // text type's parameter other than charset is ignored, a quoted charset is read, and
            // an unknown charset is answered as a bad request.
            Func<string, string> post = contentType =>
            {
                using (var client = new TcpClient("127.0.0.1", port))
                {
                    var request = Encoding.ASCII.GetBytes("POST /nothing HTTP/1.1\r\nHost: x\r\nContent-Type: " + contentType + "\r\nContent-Length: 5\r\n\r\nhello");
                    client.GetStream().Write(request, 0, request.Length);
                    client.GetStream().ReadTimeout = 5000;
                    return new StreamReader(client.GetStream()).ReadLine();
                }
            };
            Assert.StartsWith("HTTP/1.1 404", post("text/plain; format=flowed"));
            Assert.Equal("hello", body);
            Assert.StartsWith("HTTP/1.1 404", post("text/plain; charset=\"utf-8\""));
            Assert.StartsWith("HTTP/1.1 400", post("text/plain; charset=none"));

            server.Stop();
            Thread.Sleep(200);
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
        }

        private static SecureMessageBase Parse(byte[] bytes)
        {
            using (var reader = new BinaryReader(new MemoryStream(bytes)))
            {
                SecureMessageHeader header = SecureMessageHeader.Parse(reader);
                Assert.Equal(bytes.Length, header.FullMessageLength);
                switch (header.MessageType)
                {
                    case CoreSecureMessageType.Verify:
                        return SecureVerifyMessage.Parse(reader, header.MessageLength);
                    default:
                        return SecureChallengeMessage.Parse(reader);
                }
            }
        }
    }
}
