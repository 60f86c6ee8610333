using System.Collections.Generic;
using System.Xml.Serialization;

namespace Norvomex.Updater.Models
{
    /// <summary>
    /// The update feed (NorvoMexSubscription.xml). Without publish targets the single package
    /// named by Version, MD5 and Address is offered; with them, the first target whose filter
    /// matches this installation supplies the package.
    /// </summary>
    [XmlRoot(@"NorvomexSubscription")]
    public class Subscription
    {
        [XmlElement(@"Version")]
        public string Version { get; set; }

        [XmlElement(@"MD5")]
        public string MD5 { get; set; }

        [XmlElement(@"Address")]
        public string Address { get; set; }

        [XmlElement(@"Forced")]
        public bool Forced { get; set; }

        [XmlArray(@"PublishTargets", IsNullable = false)]
        [
            XmlArrayItem(@"PublishTarget", IsNullable = false)
        ]
        public List<PublishTarget> PublishTargets { get; set; }
    }

    [XmlType(@"PublishTarget")]
    public class PublishTarget
    {
        [XmlElement(@"Filter")]
        public Filter LocalFilter { get; set; }

        [XmlElement(@"WebPackage")]
        public WebPackage WebPackage { get; set; }
    }

    [XmlType(@"WebPackage")]
    public class WebPackage
    {
        [XmlElement(@"Address")]
        public string Address { get; set; }

        [XmlElement(@"MD5")]
        public string MD5 { get; set; }
    }
}
