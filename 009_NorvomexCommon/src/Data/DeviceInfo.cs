using Norvomex.Common.Type;

namespace Norvomex.Common.Data
{
    /// <summary>
    /// A peer device. UID and SSID are one value: the discovery id that connections are made by.
    /// DeviceID is the peer's user id.
    /// </summary>
    public class DeviceInfo
    {
        public DeviceInfo(string uid, string name, string deviceId, AvatarType avatar)
        {
            UID = uid;
            Name = name;
            DeviceID = deviceId;
            Avatar = avatar;
        }

        public DeviceInfo(string ssid, string name, string deviceId, AvatarType avatar, string deviceType, string deviceModel, string osType, string osVersion, string discoveryType)
            : this(ssid, name, deviceId, avatar)
        {
            DeviceType = deviceType;
            DeviceModel = deviceModel;
            OsType = osType;
            OsVersion = osVersion;
            DiscoveryType = discoveryType;
        }

        public string UID { get; private set; }
        public string SSID { get { return UID; } }
        public string Name { get; private set; }
        public string DeviceID { get; private set; }
        public AvatarType Avatar { get; private set; }
        public string DeviceType { get; private set; }
        public string DeviceModel { get; private set; }
        public string OsType { get; private set; }
        public string OsVersion { get; private set; }
        public string DiscoveryType { get; private set; }
    }
}
