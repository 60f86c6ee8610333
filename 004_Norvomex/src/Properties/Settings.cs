using System.Configuration;

namespace Norvomex.Properties
{
    /// <summary>
    /// The client's settings (user.config for user-scoped values).
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The UI language tag (one of ViewModel.Consts.LanguageStrConst).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("en")]
        public string CultureInfoStr
        {
            get { return (string)this["CultureInfoStr"]; }
            set { this["CultureInfoStr"] = value; }
        }

        /// <summary>
        /// The online help address; {0} is the help page path.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://www.fileshare.example/help/{0}")]
        public string OnlineHelpURL
        {
            get { return (string)this["OnlineHelpURL"]; }
        }
    }
}
