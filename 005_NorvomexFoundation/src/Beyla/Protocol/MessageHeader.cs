/*
 * Describes the device and app for a batch of events, with snake_case JSON names. The device
 * constructor copies the facts gathered once in CoreLocalDevice and adds a new commit id and time,
 * so each Message built from it is stamped separately. The fields from account onward are not set
 * there and stay null unless a caller assigns them.
 */
using System;
using Newtonsoft.Json;
using Norvomex.Foundation.Beyla;

namespace Norvomex.Foundation.Beyla.Protocol
{
    [Newtonsoft.Json.JsonObject(MemberSerialization = Newtonsoft.Json.MemberSerialization.OptIn)]
    public class MessageHeader
    {
        /// <summary>
        /// Parameterless constructor for Json.NET. It also runs as the base of CoreLocalDevice,
        /// which then fills the properties itself.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public MessageHeader() { }
        public MessageHeader(CoreLocalDevice device)
        {
            Sdk_Ver = device.Sdk_Ver;
            Time_Zone = device.Time_Zone;
            // 32 hex digits without hyphens, new for every header.
            Commit_Id = Guid.NewGuid().ToString("N");
            // Milliseconds since the Unix epoch, in UTC, at the moment the message is built.
            Commit_Time = DateTime.Now.ToUnixTimeIntervalMS();
            PId = device.PId;
            App_Token = device.App_Token;
            App_Id = device.App_Id;
            Device_Id = device.Device_Id;

            Device_Id_Type = device.Device_Id_Type;
            Release_Channel = device.Release_Channel;
            App_Ver_Name = device.App_Ver_Name;
            App_Ver_Code = device.App_Ver_Code;
            OS_Name = device.OS_Name;
            OS_Ver = device.OS_Ver;
            Language = device.Language;
            Country = device.Country;
            Manufacture = device.Manufacture;
            Device_Model = device.Device_Model;
            Resolution = device.Resolution;
            Net_Type = device.Net_Type;
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "sdk_ver")]
        public int Sdk_Ver { get; set; }
        /// <summary>
        /// Milliseconds from UTC, for example 28800000 for UTC+8, as computed by CoreLocalDevice.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "time_zone")]

        public int Time_Zone { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "commit_id")]

        public string Commit_Id { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "commit_time")]

        public long Commit_Time { get; set; }

        /// <summary>
        /// The same for every message in one process run.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "pid")]

        public string PId { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "app_token")]

        public string App_Token { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "app_id")]

        public string App_Id { get; set; }

        /// <summary>
        /// "u." followed by the core device ID; device_id_type holds "uuid".
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "device_id")]

        public string Device_Id { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "device_id_type")]

        public string Device_Id_Type { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "release_channel")]

        public string Release_Channel { get; set; }

        /// <summary>
        /// Version.ToString of the core app version, for example 3.2.1.5.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "app_ver_name")]

        public string App_Ver_Name { get; set; }
        /// <summary>
        /// Numeric form of the app version, for example 302005000 for 3.2.x.5.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "app_ver_code")]

        public int App_Ver_Code { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "os_name")]

        public string OS_Name { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "os_ver")]

        public string OS_Ver { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "language")]

        public string Language { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "country")]

        public string Country { get; set; }

        /// <summary>
        /// The WMI vendor string, or "Unknown".
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "manufacture")]

        public string Manufacture { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "device_model")]

        public string Device_Model { get; set; }

        /// <summary>
        /// The fixed "960x480" copied from CoreLocalDevice.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "resolution")]

        public string Resolution { get; set; }

        /// <summary>
        /// Always 0 when copied from CoreLocalDevice.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "net_type")]

        public int Net_Type { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "account")]

        public string Account { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "app_device_id")]

        public string App_Device_Id { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "mac")]

        public string MAC { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "android_id")]

        public string Android_Id { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "imei")]

        public string IMEI { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "cid_sn")]

        public string CId_SN { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "build_num")]

        public string Build_Num { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "mobile_data_type")]

        public string Mobile_Data_Type { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "promotion_channel")]

        public string Promotion_Channel { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "carrier")]

        public string Carrier { get; set; }
    }
}
