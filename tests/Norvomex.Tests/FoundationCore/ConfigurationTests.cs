using System.IO;
using Xunit;

namespace Norvomex.Tests.FoundationCore
{
    /// <summary>
    /// Each FoundationDomain is a fresh start of the library that reads what the last one saved.
    /// The other Foundation tests save the same Configuration.xml, so they don't run alongside.
    /// </summary>
    [Collection("FoundationPorts")]
    public class ConfigurationTests
    {
        [Fact]
        public void SettingsSurviveARestart()
        {
            FoundationDomain first = FoundationDomain.Create();
            string[] before = first.GetUser();
            Assert.False(string.IsNullOrEmpty(before[0]));
            Assert.Equal(before[1], before[0]);

            first.SetUser("Desk-A", Norvomex.Foundation.Core.CoreAvatar.Avatar05, "/tmp/received", "Debug");

            string[] after = FoundationDomain.Create().GetUser();
            Assert.Equal(new[] { before[0], before[0], "Desk-A", "Avatar05", "/tmp/received", "Debug" }, after);
        }

        [Fact]
        public void UnreadableFileGivesDefaults()
        {
            string dataLocation = FoundationDomain.Create().DataLocation;
            Directory.CreateDirectory(dataLocation);
            File.WriteAllText(Path.Combine(dataLocation, "Configuration.xml"), "<not a configuration");

            string[] user = FoundationDomain.Create().GetUser();

            Assert.False(string.IsNullOrEmpty(user[0]));
            Assert.False(string.IsNullOrEmpty(user[2]));
            Assert.Equal("Avatar01", user[3]);
            Assert.Equal("Error", user[5]);
        }
    }
}
