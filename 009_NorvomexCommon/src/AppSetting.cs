using System.Configuration;
using Norvomex.Common.Type;

namespace Norvomex.Common
{
    /// <summary>
    /// The user's settings: this device's user id and the chosen name and avatar.
    /// </summary>
    public sealed class AppSetting : ApplicationSettingsBase
    {
        private static readonly AppSetting _default = (AppSetting)Synchronized(new AppSetting());

        public static AppSetting Default
        {
            get { return _default; }
        }

        [UserScopedSetting]
        public string AppUID
        {
            get { return (string)this["AppUID"]; }
            set { this["AppUID"] = value; }
        }

        [UserScopedSetting]
        public string AvatarName
        {
            get { return (string)this["AvatarName"]; }
            set { this["AvatarName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("ANDY")]
        public AvatarType AvatarType
        {
            get { return (AvatarType)this["AvatarType"]; }
            set { this["AvatarType"] = value; }
        }
    }
}
