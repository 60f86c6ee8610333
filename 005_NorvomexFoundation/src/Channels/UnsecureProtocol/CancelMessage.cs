/*
 * Builds and parses the cancel message for a shared item. Outgoing, the constructor stamps the
 * fixed message type, packet type and subject, then stores the CancelMessageContent twice: as an
 * object in MessageContent and as JSON text in Content. Incoming, CreateFormMessageBase reads the
 * raw Source into a CancelMessage and then parses its Content string a second time to rebuild
 * MessageContent.
 */
using System;
using Newtonsoft.Json;
using Norvomex.Foundation.Core;

namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    [JsonObject(MemberSerialization.OptOut)]
    class CancelMessage : Message
    {
        #region Private Members

        internal const string DefaultMessageType = "cancel_shared_item";
        internal const string DefaultPacketType = "message";
        internal const string DefaultSubject = "cancel_item";
        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructors

        /// <summary>
        /// Reserved for Json.NET during CreateFormMessageBase. It runs no null check and sets none
        /// of the defaults, so those values come from the parsed text.
        /// </summary>
        [JsonConstructor]
        private CancelMessage() { }

        internal CancelMessage(CoreDevice targetdevice, CancelMessageContent messageContent)
            : base(CoreLocalDevice.Instance, targetdevice)
        {
            if (messageContent == null)
            {
                throw new ArgumentNullException("messageContent");
            }


            this.MessageType = CancelMessage.DefaultMessageType;
            this.PacketType = CancelMessage.DefaultPacketType;
            this.Subject = CancelMessage.DefaultSubject;

            this.MessageContent = messageContent;

            // Content is the text that goes on the wire. MessageContent is the typed view of the
            // same data.
            this.Content = JsonConvert.SerializeObject(messageContent);
        }

        #endregion

        #region Internal Properties

        internal CancelMessageContent MessageContent { get; private set; }

        #endregion

        #region Internal Static Methods

        internal static CancelMessage CreateFormMessageBase(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(CancelMessage.DefaultPacketType);
            }
            // Any failure is logged and turned into a null return, so callers must test for null.
            // This covers malformed Source, a missing Content string and a Source that is the JSON
            // literal null.
            try
            {
                var cancelMessage = JsonConvert.DeserializeObject<CancelMessage>(message.Source);

                // This is the second stage of the parse, because the outer object's Content is
                // itself JSON text.
                cancelMessage.MessageContent = JsonConvert.DeserializeObject<CancelMessageContent>(cancelMessage.Content);

                return cancelMessage;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "CreateFormMessageBase: Caught unexpected exception.");
            }
            return null;
        }



        #endregion
    }

    [JsonObject(MemberSerialization.OptOut)]
    class CancelMessageContent
    {
        #region Internal Properties

        [JsonProperty(PropertyName = "share_type")]
        internal CoreShareType ShareType { get; set; }

        [JsonProperty(PropertyName = "record_id")]
        internal string ID { get; set; }

        #endregion
    }
}
