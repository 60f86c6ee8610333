using Xunit;

namespace Norvomex.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void TestHostRuns()
        {
            Assert.True(true);
        }
    }
}
