using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using Norvomex.Foundation.Native;
using Norvomex.Service;
using Xunit;

namespace Norvomex.Tests.Service
{
    /// <summary>
    /// The hotspot service's operations in process, as the service host creates it, down to the
    /// Wi-Fi adapter stand-in (stubs/wlanapi), whose state lives for the whole test process.
    /// </summary>
    public class HostedNetworkServiceTests : IClassFixture<OutputFolderDomain>, IDisposable
    {
        private readonly ServiceInDomain service;

        public HostedNetworkServiceTests(OutputFolderDomain domain)
        {
            service = ServiceInDomain.Create(domain.Domain);
        }

        public void Dispose()
        {
            service.Dispose();
        }

        [Fact]
        public void NameIsOneTo32Bytes()
        {
            string longest = new string('n', 32);
            service.SetHostedNetworkName(longest);
            Assert.Equal(longest, service.GetHostedNetworkName());

            Assert.Throws<ArgumentOutOfRangeException>(() => service.SetHostedNetworkName(longest + "n"));
            Assert.Throws<ArgumentOutOfRangeException>(() => service.SetHostedNetworkName(String.Empty));
            Assert.Throws<ArgumentNullException>(() => service.SetHostedNetworkName(null));
            Assert.Equal(longest, service.GetHostedNetworkName());
        }

        [Fact]
        public void KeyIsEightTo63Bytes()
        {
            service.SetHostedNetworkKey("12345678");
            Assert.Equal("12345678", service.GetHostedNetworkKey());
            string longest = new string('k', 63);
            service.SetHostedNetworkKey(longest);
            Assert.Equal(longest, service.GetHostedNetworkKey());

            Assert.Throws<ArgumentOutOfRangeException>(() => service.SetHostedNetworkKey("1234567"));
            Assert.Throws<ArgumentOutOfRangeException>(() => service.SetHostedNetworkKey(longest + "k"));
            Assert.Throws<ArgumentNullException>(() => service.SetHostedNetworkKey(null));
            Assert.Equal(longest, service.GetHostedNetworkKey());
        }

        [Fact]
        public void StartsAndStopsTheHostedNetwork()
        {
            Assert.True(service.StartHostedNetwork());
            Assert.Equal(NativeMethods.WlanHostedNetworkState.Active, service.GetHostedNetworkStatus());

            service.SetIPAddress(IPAddress.Parse("10.77.0.1"), IPAddress.Parse("255.255.255.0"));

            Assert.True(service.StopHostedNetwork());
            Assert.Equal(NativeMethods.WlanHostedNetworkState.Idle, service.GetHostedNetworkStatus());
        }

        [Fact]
        public void StartIsRefusedWhenHostedNetworkingIsNotAllowed()
        {
            Assert.Equal(0, service.SetAllowed(false));
            try
            {
                Assert.False(service.StartHostedNetwork());
            }
            finally
            {
                Assert.Equal(0, service.SetAllowed(true));
            }
            Assert.True(service.StartHostedNetwork());
            Assert.True(service.StopHostedNetwork());
        }

        /// <summary>
        /// Without wlanapi (here: an application domain whose folder lacks the stand-in) the
        /// service has no manager and answers every call emptily instead of throwing.
        /// </summary>
        [Fact]
        public void WithoutWlanApiEveryOperationAnswersEmpty()
        {
            string dir = Path.Combine(Path.GetTempPath(), "norvomex-svc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var domain = (AppDomain)null;
            try
            {
                foreach (Type type in new[] { typeof(ServiceInDomain), typeof(HostedNetworkService), typeof(NativeMethods), typeof(NLog.Logger) })
                {
                    File.Copy(type.Assembly.Location, Path.Combine(dir, Path.GetFileName(type.Assembly.Location)));
                }
                domain = AppDomain.CreateDomain("no-wlanapi", null, new AppDomainSetup { ApplicationBase = dir });
                using (var noWlanApi = ServiceInDomain.Create(domain))
                {
                    noWlanApi.SetHostedNetworkName(null);
                    noWlanApi.SetHostedNetworkKey(null);
                    noWlanApi.SetIPAddress(IPAddress.Parse("10.77.0.1"), IPAddress.Parse("255.255.255.0"));
                    Assert.Null(noWlanApi.GetHostedNetworkName());
                    Assert.Null(noWlanApi.GetHostedNetworkKey());
                    Assert.Null(noWlanApi.GetHostedNetworkAuthAlgorithm());
                    Assert.Equal(NativeMethods.WlanHostedNetworkState.Unavailable, noWlanApi.GetHostedNetworkStatus());
                    Assert.False(noWlanApi.StartHostedNetwork());
                    Assert.False(noWlanApi.StopHostedNetwork());
                }
            }
            finally
            {
                if (domain != null)
                {
                    AppDomain.Unload(domain);
                }
                Directory.Delete(dir, true);
            }
        }
    }

    /// <summary>
    /// A domain that loads the assemblies from the test output folder, beside the stand-in;
    /// xunit runs them from shadow copies, where Mono does not look for it.
    /// </summary>
    public class OutputFolderDomain : IDisposable
    {
        public readonly AppDomain Domain = AppDomain.CreateDomain("wlanapi", null,
            new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ShadowCopyFiles = "false" });

        public void Dispose()
        {
            AppDomain.Unload(Domain);
        }
    }

    /// <summary>
    /// A HostedNetworkService created inside another domain, called through this object.
    /// </summary>
    public class ServiceInDomain : MarshalByRefObject, IDisposable
    {
        private readonly HostedNetworkService service = new HostedNetworkService();

        public static ServiceInDomain Create(AppDomain domain)
        {
            return (ServiceInDomain)domain.CreateInstanceAndUnwrap(typeof(ServiceInDomain).Assembly.FullName, typeof(ServiceInDomain).FullName);
        }

        public string GetHostedNetworkName() => service.GetHostedNetworkName();
        public void SetHostedNetworkName(string name) => service.SetHostedNetworkName(name);
        public string GetHostedNetworkKey() => service.GetHostedNetworkKey();
        public void SetHostedNetworkKey(string key) => service.SetHostedNetworkKey(key);
        public string GetHostedNetworkAuthAlgorithm() => service.GetHostedNetworkAuthAlgorithm();
        public NativeMethods.WlanHostedNetworkState GetHostedNetworkStatus() => service.GetHostedNetworkStatus();
        public bool StartHostedNetwork() => service.StartHostedNetwork();
        public bool StopHostedNetwork() => service.StopHostedNetwork();
        public void SetIPAddress(IPAddress ipAddress, IPAddress mask) => service.SetIPAddress(ipAddress, mask);
        public void Dispose() => service.Dispose();

        /// <summary>
        /// What "netsh wlan set hostednetwork mode=allow|disallow" does.
        /// </summary>
        public int SetAllowed(bool allowed)
        {
            uint version;
            WlanHandle handle;
            NativeMethods.WlanOpenHandle(NativeMethods.WLAN_CLIENT_VERSION_VISTA, IntPtr.Zero, out version, out handle);
            IntPtr data = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                Marshal.WriteInt32(data, allowed ? 1 : 0);
                NativeMethods.WlanHostedNetworkReason reason;
                return NativeMethods.WlanHostedNetworkSetProperty(handle, NativeMethods.WlanHostedNetworkOpcode.Enable, sizeof(int), data, out reason, IntPtr.Zero);
            }
            finally
            {
                Marshal.FreeHGlobal(data);
                handle.Dispose();
            }
        }
    }
}
