/*
 * Message from the local device to a target device with message type "user_kicked", packet type
 * "message" and subject "kickoff". It names the target device under the "user" key.
 * CreateFormMessageBase turns a parsed base Message into a RejectMessage by deserializing the raw
 * text again.
 */
namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    using System;
    using Newtonsoft.Json;
    using NLog;
    using Core;

    [JsonObject(MemberSerialization.OptIn)]
    internal class RejectMessage : Message
    {
        #region Logger

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion Logger

        #region Fileds

        internal const string DefaultMessageType = "user_kicked";
        internal const string DefaultPacketType = "message";
        internal const string DefaultSubject = "kickoff";

        #endregion Fileds

        #region Constructors

        [JsonConstructor]
        private RejectMessage()
        {
        }

        /// <summary>
        /// The base constructor has already thrown if targetdevice is null, before its ID is read
        /// here.
        /// </summary>
        internal RejectMessage(CoreDevice targetdevice)
            : base(CoreLocalDevice.Instance, targetdevice)
        {
            this.MessageType = DefaultMessageType;
            this.PacketType = DefaultPacketType;
            this.Subject = DefaultSubject;

            this.RejectedDeviceID = targetdevice.ID;
        }

        #endregion Constructors

        #region Properties

        [JsonProperty(PropertyName = "user")]
        public string RejectedDeviceID { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Expects a message from Message.FromJson, since only those carry Source. Errors are
        /// logged and give null.
        /// </summary>
        internal static RejectMessage CreateFormMessageBase(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(DefaultPacketType);
            }

            try
            {
                return JsonConvert.DeserializeObject<RejectMessage>(message.Source);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "CreateFormMessageBase: Caught unexpected exception.");
            }

            return null;
        }

        #endregion Methods
    }
}
