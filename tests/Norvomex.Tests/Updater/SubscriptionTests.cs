using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Norvomex.Updater.Helper;
using Norvomex.Updater.Models;
using Xunit;

namespace Norvomex.Tests.Updater
{
    /// <summary>
    /// The updater's feed rules that run without WPF: the shipped schema, the parse, the target
    /// filter, the vendor signature check and the package MD5.
    /// </summary>
    public class SubscriptionTests : IDisposable
    {
        private const string Feed =
            "<NorvomexSubscription><Version>2.0.0.0</Version><Forced>true</Forced><PublishTargets>" +
            "<PublishTarget><Filter><AppVersionScopes><VersionScope minimum=\"0.5\" maximum=\"0.9\" /></AppVersionScopes></Filter>" +
            "<WebPackage><Address>http://127.0.0.1/old.exe</Address><MD5>11</MD5></WebPackage></PublishTarget>" +
            "<PublishTarget><Filter><AppVersionScopes><VersionScope minimum=\"1.0\" /></AppVersionScopes>" +
            "<OSVersionScopes><VersionScope maximum=\"10.0.19041.1\" /></OSVersionScopes>" +
            "<AppChannelScope><Channel> Beta</Channel></AppChannelScope><OSLanguageScope><Language>en</Language></OSLanguageScope>" +
            "<OSRegionScope><Region>1033</Region></OSRegionScope></Filter>" +
            "<WebPackage><Address>http://127.0.0.1/beta.exe</Address><MD5>22</MD5></WebPackage></PublishTarget>" +
            "<PublishTarget><Filter /><WebPackage><Address>http://127.0.0.1/all.exe</Address><MD5>33</MD5></WebPackage></PublishTarget>" +
            "</PublishTargets>{0}</NorvomexSubscription>";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "updater-" + Guid.NewGuid().ToString("N"));

        public SubscriptionTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private static string XsdPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UpdateConfig.SubscriptionXsdFilePath); }
        }

        private string Write(string name, string text)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void FeedPassesTheSchemaParsesAndTheFirstMatchingTargetWins()
        {
            var path = Write("feed.xml", string.Format(Feed, ""));

            Assert.True(SubscriptionValidator.ValidateXmlByXsd(path, XsdPath));
            var subscription = SubscriptionValidator.ParseSubscriptionFromXml(path);
            Assert.Equal("2.0.0.0", subscription.Version);
            Assert.True(subscription.Forced);
            Assert.Equal(3, subscription.PublishTargets.Count);

            var beta = SubscriptionValidator.GetMatchedTarget(subscription.PublishTargets, "1.0.0.0", "10.0.19041.1", "BETA ", "EN", 1033);
            Assert.Equal("http://127.0.0.1/beta.exe", beta.WebPackage.Address);
            Assert.Equal("22", beta.WebPackage.MD5);

            // Each scope of the second target rules it out on its own; the catch-all comes next.
            Assert.Equal("http://127.0.0.1/all.exe", SubscriptionValidator.GetMatchedTarget(subscription.PublishTargets, "1.0.0.0", "10.0.19041.2", "Beta", "en", 1033).WebPackage.Address);
            Assert.Equal("http://127.0.0.1/all.exe", SubscriptionValidator.GetMatchedTarget(subscription.PublishTargets, "1.0.0.0", "10.0.19041.1", "Stable", "en", 1033).WebPackage.Address);
            Assert.Equal("http://127.0.0.1/all.exe", SubscriptionValidator.GetMatchedTarget(subscription.PublishTargets, "1.0.0.0", "10.0.19041.1", "Beta", "de", 1033).WebPackage.Address);
            Assert.Equal("http://127.0.0.1/all.exe", SubscriptionValidator.GetMatchedTarget(subscription.PublishTargets, "1.0.0.0", "10.0.19041.1", "Beta", "en", 1031).WebPackage.Address);
            Assert.Equal("http://127.0.0.1/old.exe", SubscriptionValidator.GetMatchedTarget(subscription.PublishTargets, "0.9", "10.0.19041.1", "Beta", "en", 1033).WebPackage.Address);
        }

        [Fact]
        public void VersionScopeBoundsAreInclusiveAndAnUnparsableVersionNeverMatches()
        {
            var scope = new VersionScope { Minimum = "1.0", Maximum = "2.0" };

            Assert.True(scope.IsMatched("1.0"));
            Assert.True(scope.IsMatched("2.0"));
            Assert.False(scope.IsMatched("2.0.1"));
            Assert.False(scope.IsMatched("0.9.9"));
            Assert.False(scope.IsMatched("1.5-beta"));
            Assert.False(new VersionScope { Maximum = "bad" }.IsMatched("1.0"));
        }

        [Fact]
        public void SchemaKeepsTheSignatureSlotAndRefusesABrokenFeed()
        {
            var signed = Write("signed.xml", string.Format(Feed, "<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><SignedInfo /></Signature>"));
            var noVersion = Write("noversion.xml", string.Format(Feed, "").Replace("<Version>2.0.0.0</Version>", ""));
            var badRegion = Write("badregion.xml", string.Format(Feed, "").Replace("<Region>1033</Region>", "<Region>en-US</Region>"));

            Assert.True(SubscriptionValidator.ValidateXmlByXsd(signed, XsdPath));
            Assert.False(SubscriptionValidator.ValidateXmlByXsd(noVersion, XsdPath));
            Assert.False(SubscriptionValidator.ValidateXmlByXsd(badRegion, XsdPath));
        }

        [Fact]
        public void OnlyAFeedSignedWithAVendorKeyIsTrusted()
        {
            var unsigned = Write("unsigned.xml", string.Format(Feed, ""));
            Assert.Equal(XMLFileValidator.TrustStatus.FileNotSigned, XMLFileValidator.GetTrustStatus(unsigned));

            // A well-formed signature by any key other than the two vendor keys is refused.
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(string.Format(Feed, ""));
            using (var key = new RSACryptoServiceProvider(1024))
            {
                var signedXml = new SignedXml(document) { SigningKey = key };
                var reference = new Reference("");
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signedXml.AddReference(reference);
                signedXml.ComputeSignature();
                document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            }
            var selfSigned = Path.Combine(_folder, "selfsigned.xml");
            document.Save(selfSigned);

            Assert.Equal(XMLFileValidator.TrustStatus.FileNotTrusted, XMLFileValidator.GetTrustStatus(selfSigned));
            Assert.Equal(XMLFileValidator.TrustStatus.FileNotFound, XMLFileValidator.GetTrustStatus(Path.Combine(_folder, "missing.xml")));
        }

        [Fact]
        public void PackageMD5MustMatchTheFeed()
        {
            var package = Write("NorvoMexSetup.exe", "abc");
            const string md5OfAbc = "900150983CD24FB0D6963F7D28E17F72";

            Assert.True(CheckPackageMD5.CheckInstallPackageMD5(package, md5OfAbc.ToLower()));
            File.AppendAllText(package, "d");
            Assert.False(CheckPackageMD5.CheckInstallPackageMD5(package, md5OfAbc));
            Assert.False(CheckPackageMD5.CheckInstallPackageMD5(Path.Combine(_folder, "missing.exe"), md5OfAbc));
        }
    }
}
