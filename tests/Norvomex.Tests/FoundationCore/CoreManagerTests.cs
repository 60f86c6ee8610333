using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Norvomex.Tests.FoundationCore
{
    [Collection("FoundationPorts")]
    public class CoreManagerTests
    {
        private const int UnsecurePort = 55283;
        private const int SecurePort = 25999;

        [Fact]
        public void StartReportsTakenPortAndCloseStopsListening()
        {
            var taken = new TcpListener(IPAddress.Any, SecurePort);
            taken.Start();
            FoundationDomain core = FoundationDomain.Create();
            try
            {
                core.StartCore();
                Assert.True(WaitFor(() => core.IsPortOccupied));
                Assert.Equal(SecurePort, core.PortOccupied);
                Assert.True(WaitFor(() => CanConnect(UnsecurePort)));
            }
            finally
            {
                core.CloseCore();
                taken.Stop();
            }

            Assert.True(WaitFor(() => !CanConnect(UnsecurePort)));
        }

        [Fact]
        public void CloseStopsTheSecureListenerToo()
        {
            FoundationDomain core = FoundationDomain.Create();
            core.StartCore();
            Assert.True(WaitFor(() => CanConnect(SecurePort)));
            Assert.False(core.IsPortOccupied);

            core.CloseCore();

            Assert.True(WaitFor(() => !CanConnect(SecurePort) && !CanConnect(UnsecurePort)));
        }

        internal static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        internal static bool CanConnect(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
