/*
 * JSON envelope used by the unsecured protocol. Because serialization is opt-in, only properties
 * tagged with JsonProperty become keys. The device constructor fills in a new message ID, fixed
 * version values and IDs from the two devices, and subclasses set the type, subject and content.
 * FromJson parses incoming text and keeps it in Source, which the subclasses'
 * CreateFormMessageBase methods parse again into their own type.
 */
namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    using System;
    using Newtonsoft.Json;
    using NLog;
    using Core;

    [JsonObject(MemberSerialization.OptIn)]
    internal class Message
    {
        #region Logger

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion Logger

        #region Constructors

        /// <summary>
        /// Json.NET uses this when deserializing, and it leaves every property unset.
        /// </summary>
        [JsonConstructor]
        protected Message()
        {
        }

        internal Message(CoreDevice device, CoreDevice targetdevice)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (targetdevice == null)
            {
                throw new ArgumentNullException("targetdevice");
            }

            // The "N" format gives 32 hex digits without hyphens, and the packet ID reuses the
            // same value.
            this.MessageID = Guid.NewGuid().ToString("N");
            this.PacketID = this.MessageID;
            this.MessageVersion = 1;
            this.Version = "1";

            this.TargetDeviceID = targetdevice.ID;
            // SourceDeviceID and DeviceID both hold the sender's ID.
            this.SourceDeviceID = device.ID;
            this.DeviceID = device.ID;
            this.DeviceName = device.Name;
        }

        #endregion Constructors

        #region Properties

        [JsonProperty(PropertyName = "msg_id")]
        public string MessageID { get; set; }

        [JsonProperty(PropertyName = "msg_type")]
        public string MessageType { get; set; }

        [JsonProperty(PropertyName = "msg_ver")]
        public int MessageVersion { get; set; }

        [JsonProperty(PropertyName = "from")]
        public string SourceDeviceID { get; set; }

        [JsonProperty(PropertyName = "to")]
        public string TargetDeviceID { get; set; }

        [JsonProperty(PropertyName = "subject")]
        public string Subject { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Content { get; set; }

        [JsonProperty(PropertyName = "packet_id")]
        public string PacketID { get; set; }

        [JsonProperty(PropertyName = "packet_type")]
        public string PacketType { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "identity")]
        public string DeviceID { get; set; }

        [JsonProperty(PropertyName = "nickname")]
        public string DeviceName { get; set; }

        /// <summary>
        /// Not serialized, because it has no JsonProperty. It is null unless the message came from
        /// FromJson.
        /// </summary>
        internal string Source { get; private set; }

        #endregion Properties

        #region Methods

        internal string ToJson()
        {
            // Null properties are left out, so a message with no subject has no "subject" key.
            return JsonConvert.SerializeObject(
                this,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        /// <summary>
        /// Any exception is logged as a warning and null is returned. A null deserialization
        /// result, such as for the text "null", fails when Source is set and ends the same way.
        /// </summary>
        internal static Message FromJson(string s)
        {
            Message message = null;

            try
            {
                message = JsonConvert.DeserializeObject<Message>(s);
                message.Source = s;
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, "FromJson: Caught unexpected exception.");
            }

            return message;
        }

        #endregion Methods
    }
}
