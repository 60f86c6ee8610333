/*
 * Describes a remote PC or phone and builds one from a received presence message. FromMessage
 * copies the message fields and parses the device type. It then corrects that type against the
 * declared category and turns the '#'-separated address list into endpoints, using the sender
 * address as the current one. The computed properties classify the device by its OS type and check
 * it against the trust database record for its store device type. They also compare its QR code
 * mask with the local device's mask.
 */
namespace Norvomex.Foundation.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;

    using NLog;

    using Norvomex.Foundation.Channels.UnsecureProtocol;
    using Norvomex.Foundation.Helper.Wlan;
    using Norvomex.Foundation.TrustDevices;

    /// <summary>
    ///    Represents a base remote device on PC or Phone.
    /// </summary>
    public class CoreDevice
    {
        /// <summary>
        /// Shared instance with an empty ID. Its LastSeen is the time the type was first
        /// initialized.
        /// </summary>
        public static CoreDevice Empty = new CoreDevice() { ID = string.Empty };
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private string _ID;

        public CoreDevice()
        {
            // Local time of construction. For devices built by FromMessage, this is when the
            // presence message was processed.
            LastSeen = DateTime.Now;
        }

        #region Device properties

        /// <summary>
        /// Gets or sets the device ID.
        /// </summary>
        public virtual string ID
        {
            get
            {
                return _ID;
            }

            set
            {
                _ID = value;
            }
        }

        public bool? IsPCLAN
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the device name. It's also the login name by default.
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// Gets or sets the avatar of device.
        /// </summary>
        public virtual CoreAvatar Avatar { get; set; }

        public CoreDeviceStatus Status { get; set; }

        public virtual bool IsSecured { get; set; }

        public bool IsPhone
        {
            get
            {
                // Any OS type other than "windows", compared case-insensitively, counts as a
                // phone, and so does a missing one.
                if (string.Equals(OSType, "windows", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Only phones can be trusted. The database is searched by store device type rather than by
        /// ID, so a single record per type decides. The device is trusted only when that record's
        /// Id equals ID, ignoring case.
        /// </summary>
        public bool IsTrusted
        {
            get
            {
                if (IsPhone == false)
                {
                    return false;
                }

                TrustDeviceRecord recordByType =
                    TrustDevicesDatabase.Default.GetRecord(TrustDeviceRecord.GetStoreDeviceType(this.DeviceType));
                if (recordByType == null)
                {
                    return false;
                }

                return string.Equals(recordByType.Id, ID, StringComparison.OrdinalIgnoreCase);
            }
        }
        
        public IEnumerable<CoreEndPoint> EndPoints { get; set; }

        public CoreEndPoint CurrentEndPoint { get; set; }

        public string OSType { get; set; }

        public string OSVersion { get; set; }

        public string Model { get; set; }

        public CoreDeviceType DeviceType { get; set; }

        public string DownloadPort { get; set; }

        public string QRCodeMask { get; set; }

        /// <summary>
        /// True when the mask announced by the remote device equals the local device's current
        /// mask, ignoring case.
        /// </summary>
        public bool ConnectedFromQRCode
        {
            get
            {
                return string.Equals(
                    this.QRCodeMask, 
                    CoreLocalDevice.Instance.QRCodeMask, 
                    StringComparison.OrdinalIgnoreCase);
            }
        }

        public CoreWirelessState WirelessState { get; set; }

        public string WirelessMode { get; set; }

        public Dot11BssType WirelessBssType { get; set; }

        public long WirelessSpeed { get; set; }

        public string WirelessSSID { get; set; }

        public PhysicalAddress WirelessBSSID { get; set; }

        public DateTime LastSeen { get; set; }

        #endregion

        internal static CoreDevice FromMessage(PresenceMessage message, IPEndPoint remote)
        {
            string pcmask = string.Empty;
            Dictionary<string, string> extraInfo = message.ExtraInfo;
            // The pcmask entry is used only when it is present and non-empty. Otherwise QRCodeMask
            // stays an empty string.
            if (extraInfo != null)
            {
                if (extraInfo.ContainsKey("pcmask") && !string.IsNullOrEmpty(extraInfo["pcmask"]))
                {
                    pcmask = extraInfo["pcmask"];
                }
            }

            var result = new CoreDevice
                             {
                                 ID = message.SourceDeviceID,
                                 Name = message.DeviceName,
                                 Avatar = (CoreAvatar)message.Avatar,
                                 Model = message.DeviceModel,
                                 OSType = message.OSType,
                                 OSVersion = message.OSVersion.ToString(),
                                 DownloadPort = message.Port,
                                 QRCodeMask = pcmask,
                                 IsSecured = message.IsSecured,
                                 Status = message.IsOnline ? CoreDeviceStatus.Online : CoreDeviceStatus.Offline
                             };

            // Parsing ignores case. A null, unknown or otherwise unparsable DeviceType falls back
            // to Unknown instead of failing the whole message.
            try
            {
                result.DeviceType = (CoreDeviceType)Enum.Parse(typeof(CoreDeviceType), message.DeviceType, true);
            }
            catch
            {
                result.DeviceType = CoreDeviceType.Unknown;
            }

            // The category overrides the parsed type when the two disagree. For example,
            // DeviceType "Desktop" with category "phone" ends as Unknown. Category matching is
            // case-sensitive.
            switch (message.DeviceCategory)
            {
                case "phone":
                    // An unknown phone type is inferred. A model containing "iphone" in any case
                    // gives Iphone, and an OS type of "android" gives Android.
                    if (result.DeviceType == CoreDeviceType.Unknown)
                    {
                        if (result.Model.ToLowerInvariant().Contains("iphone"))
                        {
                            result.DeviceType = CoreDeviceType.Iphone;
                        }
                        else if (result.OSType.Equals("android", StringComparison.InvariantCultureIgnoreCase))
                        {
                            result.DeviceType = CoreDeviceType.Android;
                        }
                        else
                        {
                            result.DeviceType = CoreDeviceType.Unknown;
                        }
                    }
                    else if (result.DeviceType != CoreDeviceType.Android 
                            && result.DeviceType != CoreDeviceType.Iphone 
                            && result.DeviceType != CoreDeviceType.Winphone)
                    {
                        result.DeviceType = CoreDeviceType.Unknown;
                    }
                    break;
                case "pc":
                    // Only Desktop, Notebook and AllinOne are accepted for the PC category.
                    if (result.DeviceType != CoreDeviceType.Desktop 
                        && result.DeviceType != CoreDeviceType.Notebook 
                        && result.DeviceType != CoreDeviceType.AllinOne)
                    {
                        result.DeviceType = CoreDeviceType.Unknown;
                    }
                    break;
                // Pads keep whatever type was parsed.
                case "pad":
                    break;
                default:
                    // Unhandled categories are logged only for devices whose OS type is known and
                    // is not Windows.
                    if (result.OSType != null && !result.OSType.Equals("windows", StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.Warn("FromMessage: Unhandled device category: {0}", message.DeviceCategory);
                    }
                    break;
            }

            // Empty pieces are dropped, so "a#b#" yields two endpoints. Without IPs, EndPoints
            // stays null. The query is deferred, so each enumeration creates new CoreEndPoint
            // objects.
            if (!String.IsNullOrEmpty(message.IPs))
            {
                result.EndPoints =
                    from ip in message.IPs.Split('#') where ip.Length > 0 select new CoreEndPoint(ip);
            }

            // This is the endpoint the message actually came from, independent of the advertised
            // list.
            result.CurrentEndPoint = new CoreEndPoint(remote);
            return result;
        }

        /// <summary>
        /// Just compare key properties to test if the two device object can be red together on console .
        /// </summary>
        public static bool IsSameDevice(CoreDevice device1, CoreDevice device2)
        {
            // Devices match on Name, Avatar and IsSecured only. ID, endpoints and type are
            // ignored, so devices with different IDs but equal values for these three count as the
            // same.
            if (device1.Name == device2.Name && device1.Avatar == device2.Avatar && device1.IsSecured == device2.IsSecured)
            {
                return true;
            }
            return false;
        }
    }
}
