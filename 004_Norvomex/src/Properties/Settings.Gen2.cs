using System.Configuration;

namespace Norvomex.Properties
{
    /// <summary>
    /// The keys read by the second-generation classes (page header mail links, update check,
    /// metrics). The addresses are placeholders.
    /// </summary>
    internal sealed partial class Settings
    {
        /// <summary>
        /// Where the feedback mail goes.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("feedback@feedbackportal.example")]
        public string MailAdress
        {
            get { return (string)this["MailAdress"]; }
        }

        /// <summary>
        /// The download page named in the invitation mail.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://cdn.example/NorvoMex/download")]
        public string DownloadAddress
        {
            get { return (string)this["DownloadAddress"]; }
        }

        /// <summary>
        /// The product page named in the invitation mail.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://www.fileshare.example/learnmore")]
        public string LearnMoreAddress
        {
            get { return (string)this["LearnMoreAddress"]; }
        }

        /// <summary>
        /// The update subscription file AutoUpdate reads.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://updates.example/pc/NorvoMexSubscription.xml")]
        public string SubscriptionAdress
        {
            get { return (string)this["SubscriptionAdress"]; }
        }

        /// <summary>
        /// Passed to the metrics agent as its debug (external) mode.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool MetricDebug
        {
            get { return (bool)this["MetricDebug"]; }
        }
    }
}
