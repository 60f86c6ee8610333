using System;
using System.Collections.Generic;
using System.Linq;
using Norvomex.Foundation.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Reflection;

namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    /// <summary>
    /// Only members marked with JsonProperty are written or read. A new property without that
    /// attribute never reaches the wire.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]   
    class PresenceMessage : Message
    {
        internal const String DefaultMessageType = "user_presence";
        internal const String DefaultPacketType = "presence";
        internal const String DefaultPacketOS = "windows";

        //兼容旧版
        internal static int DefaultPacketOSVersion = Environment.OSVersion.Version.Major * 100 + Environment.OSVersion.Version.Minor;

        /// <summary>
        /// This logger is shared by both parse methods for their failure reports.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Json.NET uses this constructor when it reads a message. It takes nothing from
        /// CoreLocalDevice, so parsed messages hold only the values in the JSON.
        /// </summary>
        [JsonConstructor]
        protected PresenceMessage()
            : base()
        {
        }

        internal PresenceMessage(CoreDevice targetdevice, bool isOnline, PresenceStatus status)
            : this(targetdevice, isOnline)
        {
            // This runs after the chained constructor has returned, so Status is set on offline
            // messages as well.
            this.Status = status;
        }

        /// <summary>
        /// The sender is always the local device. Only the target varies.
        /// </summary>
        internal PresenceMessage(CoreDevice targetdevice, bool isOnline)
            : base(CoreLocalDevice.Instance, targetdevice)
        {
            this.MessageType = DefaultMessageType;

            //填充基础数据
            this.PacketType = DefaultPacketType;
            // The port is sent as a JSON string, not a number.
            this.Port = Servlets.HttpServerStarter.Port.ToString();

            // The fields set between here and the IsOnline check are sent whether the device goes
            // online or offline.
            this.IsOnline = isOnline;

            //IP（不管上下线）
            this.IPs = CoreLocalDevice.Instance.EndPoints == null ? string.Empty : string.Join("#", CoreLocalDevice.Instance.EndPoints.Select(endpoint => endpoint.EndPoint.Address.ToString()).ToArray());

            //指示本机是否已加密（不管上下线）
            this.IsSecured = CoreLocalDevice.Instance.IsSecured;

            // Offline messages stop here and carry only type, port, presence, ip and secure. Every
            // later field keeps its default (null or 0).
            if (!IsOnline) return;

            //用户名
            this.UserName = DeviceName;

            //旧版字段不用了，只保留app_id和app_ver旧版以此确认“不再支持“
            //产品名称
            this.AppID = "com.evritra.anyshare.windows";
            //App版本号 ：用于识别app版，如果不用于处理业务逻辑，可以只填写major为大于0的整数，其他字段填0
            var ver_entry = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
            // Each part is shifted to its own digits. For example, 3.2.x.5 gives
            // 300000000 + 2000000 + 5000 = 302005000, and 3.12.x.5 gives 312005000. Build is not
            // included.
            var major = ver_entry.Major * 100000000;
            var minor = ver_entry.Minor * 1000000;
            var revision = ver_entry.Revision * 1000;
            // A receiver compares the sum as one int, so the shifts set each part's weight.
            var version = major + minor + revision;
            this.AppVersion = version;

            //os 版本
            this.OSVersion = DefaultPacketOSVersion;
            //操作系统名称 e.g.windows、android
            this.OSType = DefaultPacketOS;
            //设备分类
            this.DeviceCategory = "pc";

            //热点名称 （只有PC有，用于ShareME功能）
            this.HotSpotSSID = CoreLocalDevice.Instance.GetHostedNetworkSSID();
            //屏幕宽度
            this.ScreenWidth = 960;
            //屏幕长度
            this.ScreenHeight = 480;
            //设备型号
            this.DeviceModel = CoreLocalDevice.Instance.Model;
            //app分发渠道类型
            this.ReleaseChannel = "www.unorvomex.example";

            //设备类型：windows_pc,android_phone,android_pad
            this.DeviceType = CoreLocalDevice.Instance.DeviceType.ToString();

            // The enum is sent as its integer value in user_icon.
            this.Avatar = (int)CoreLocalDevice.Instance.Avatar;
        }

        /// <summary>
        /// 指示本机是否加密
        /// </summary>
        [JsonProperty(PropertyName = "secure")]
        public Boolean IsSecured
        {
            get;
            set;
        }

        /// <summary>
        /// Whether the device is online or offline.
        /// </summary>
        [JsonProperty(PropertyName = "presence")]
        public Boolean IsOnline
        {
            get;
            set;
        }

        /// <summary>
        /// 概要：device's name
        /// 类型：字符串
        /// </summary>
        //普通用户名 - 可随意修改的用户名
        [JsonProperty(PropertyName = "user_name")]
        public String UserName
        {
            get;
            set;
        }

        //头像
        [JsonProperty(PropertyName = "user_icon")]
        public int Avatar
        {
            get;
            set;
        }

        //普通用户头像flag，用来判断是不是自定义图片
        [JsonProperty(PropertyName = "icon_flag")]
        public String AvatarFlag
        {
            get;
            set;
        }

        /// <summary>
        /// 概要：device IP list with “#” seperate.Will not broadcast with viaNAT.
        /// 值：木有限制
        /// 类型：字符串
        /// </summary>
        [JsonProperty(PropertyName = "ip")]
        public String IPs
        {
            get;
            set;
        }

        /// <summary>
        /// 概要：transfer port for message and data channel.
        /// </summary>
        [JsonProperty(PropertyName = "port")]
        public String Port
        {
            get;
            set;
        }

        /// <summary>
        /// Whether the local device need respond or not.
        /// </summary>
        /// <remarks>
        /// 概要：device need forceresponse if it “close”don’t response ;
        /// 值：true or false;
        /// 类型：布尔
        /// </remarks>
        [JsonProperty(PropertyName = "force_response")]
        public Boolean IsBack
        {
            // No constructor here sets this, so outgoing messages carry false unless a caller sets
            // it.
            get;
            set;
        }

        /// <summary>
        /// 概要：产品名称
        /// 类型：字符串
        /// </summary>
        [JsonProperty(PropertyName = "app_id")]
        public String AppID
        {
            get;
            set;
        }

        /// <summary>
        /// 概要：App版本号
        /// 类型：数字
        /// </summary>
        [JsonProperty(PropertyName = "app_ver")]
        public int? AppVersion
        {
            get;
            set;
        }

        /// <summary>
        /// 概要：操作系统版本 仅仅在windows/mac端有 目前类型：int
        /// </summary>
        [JsonProperty(PropertyName = "os_ver")]
        public int OSVersion
        {
            get;
            set;
        }

        /// <summary>
        /// 概要：操作系统名称
        /// </summary>
        [JsonProperty(PropertyName = "os_type")]
        public String OSType
        {
            get;
            set;
        }

        /// <summary>
        /// 概要：设备分类
        /// </summary>
        [JsonProperty(PropertyName = "device_category")]
        public String DeviceCategory
        {
            get;
            set;
        }

        /// <summary>
        /// 概要：宽度
        /// </summary>
        [JsonProperty(PropertyName = "screen_width")]
        public int? ScreenWidth
        {
            get;
            set;
        }

        /// <summary>
        /// 概要：高度
        /// </summary>
        [JsonProperty(PropertyName = "screen_height")]
        public int? ScreenHeight
        {
            get;
            set;
        }

        /// <summary>
        /// 概要：机型
        /// </summary>
        [JsonProperty(PropertyName = "device_model")]
        public String DeviceModel
        {
            get;
            set;
        }

        /// <summary>
        /// 概要：渠道
        /// </summary>
        [JsonProperty(PropertyName = "release_channel")]
        public String ReleaseChannel
        {
            get;
            set;
        }

        /// <summary>
        /// 概要：额外信息
        /// </summary>
        [JsonProperty(PropertyName = "extra_info")]
        public Dictionary<string, string> ExtraInfo
        {
            get;
            set;
        }

        /// <summary>
        /// 设备类型描述
        /// </summary>
        [JsonProperty(PropertyName = "device_type")]
        public String DeviceType
        {
            get;
            set;
        }

        /// <summary>
        /// 热点名称
        /// </summary>
        [JsonProperty(PropertyName = "ssid")]
        public string HotSpotSSID
        {
            get;
            set;
        }

        #region 状态通知相关业务数据

        /// <summary>
        /// 当前状态
        /// </summary>
        [JsonProperty(PropertyName = "status"), JsonConverter(typeof(StringEnumConverter))]
        public PresenceStatus Status
        {
            get;
            // StringEnumConverter writes the enum member's name, so renaming a PresenceStatus
            // member changes the wire value.
            set;
        }

        #endregion

        /// <summary>
        /// Covert from MessageBase instance.
        /// </summary>
        internal static PresenceMessage CreateFromMessageBase(Message message)
        {
            // A null message throws. Any failure to parse its Source is logged and returns null,
            // so callers must check the result for null.
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            try
            {
                return JsonConvert.DeserializeObject<PresenceMessage>(message.Source);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "CreateFromMessageBase: Caught unexpected exception.");
                return null;
            }
        }

        /// <summary>
        /// Create from json source.
        /// </summary>
        internal static PresenceMessage FromJson(String source)
        {
            // An empty string is rejected the same way as null, with ArgumentNullException.
            if (String.IsNullOrEmpty(source))
            {
                throw new ArgumentNullException("source");
            }

            try
            {
                // Malformed JSON does not propagate. It is logged and turned into a null return.
                return JsonConvert.DeserializeObject<PresenceMessage>(source);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "CreateFromMessageBase: Caught unexpected exception.");
                return null;
            }
        }
    }
}
