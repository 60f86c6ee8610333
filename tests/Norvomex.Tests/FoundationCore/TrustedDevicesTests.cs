using System;
using Norvomex.Foundation.Core;
using Xunit;

namespace Norvomex.Tests.FoundationCore
{
    [Collection("FoundationPorts")]
    public class TrustedDevicesTests
    {
        [Fact]
        public void TrustedPhoneIsRecognisedAfterARestart()
        {
            string id = Guid.NewGuid().ToString("N");
            FoundationDomain.Create().Trust(id, "Phone-T", CoreDeviceType.Iphone);

            FoundationDomain restarted = FoundationDomain.Create();
            Assert.True(restarted.IsTrusted(id.ToUpperInvariant(), CoreDeviceType.Iphone, "ios"));
            Assert.False(restarted.IsTrusted(Guid.NewGuid().ToString("N"), CoreDeviceType.Iphone, "ios"));
            Assert.False(restarted.IsTrusted(id, CoreDeviceType.Winphone, "winphone"));
            Assert.False(restarted.IsTrusted(id, CoreDeviceType.Iphone, "windows"));
            Assert.True(restarted.IsTrusted(id, CoreDeviceType.Iphone, null));
            try
            {
                Assert.Equal("Phone-T", restarted.GetTrustDeviceNameByType(CoreDeviceType.Iphone));
                Assert.Null(restarted.GetTrustDeviceNameByType(CoreDeviceType.Pad));
            }
            finally
            {
                restarted.CloseCore();
            }
        }
    }
}
