/*
 * Builds and parses the error message reported for a content item, which pairs a share type and
 * record id with an error code. The constructor stamps the fixed message and packet types, sets no
 * subject, and keeps the content both as an object and as JSON text in Content.
 * CreateFormMessageBase reverses this in two steps: it parses Source, then the Content string.
 */
using System;
using Newtonsoft.Json;
using Norvomex.Foundation.Core;

namespace Norvomex.Foundation.Channels.UnsecureProtocol
{

    [JsonObject(MemberSerialization.OptOut)]
    class ErrorMessage : Message
    {
        #region Private Member

        internal const string DefaultMessageType = "content_item_error";
        internal const string DefaultPacketType = "message";
        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructors

        /// <summary>
        /// Reserved for Json.NET, which fills the properties from the parsed text without the null
        /// check below.
        /// </summary>
        [JsonConstructor]
        private ErrorMessage() { }

        internal ErrorMessage(CoreDevice targetdevice, ErrorMessageContent messageContent)
            : base(CoreLocalDevice.Instance, targetdevice)
        {
            if (messageContent == null)
            {
                throw new ArgumentNullException("messageContent");
            }


            this.MessageType = ErrorMessage.DefaultMessageType;
            this.PacketType = ErrorMessage.DefaultPacketType;
            this.MessageContent = messageContent;
            // Content carries the data on the wire. MessageContent is internal and unmarked, so it
            // stays a local typed view.
            this.Content = JsonConvert.SerializeObject(messageContent);
        }

        #endregion

        #region Internal Properties

        internal ErrorMessageContent MessageContent { get; private set; }

        #endregion

        #region Internal Static Methods

        internal static ErrorMessage CreateFormMessageBase(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(ErrorMessage.DefaultPacketType);
            }
            // On any parse failure, including a Content that is missing or is not JSON, the error
            // is logged and null is returned.
            try
            {
                var errorMessage = JsonConvert.DeserializeObject<ErrorMessage>(message.Source);

                errorMessage.MessageContent = JsonConvert.DeserializeObject<ErrorMessageContent>(errorMessage.Content);

                return errorMessage;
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
    class ErrorMessageContent
    {
        [JsonProperty(PropertyName = "share_type")]
        internal CoreShareType ShareType { get; set; }

        [JsonProperty(PropertyName = "record_id")]
        internal string ID { get; set; }

        [JsonProperty(PropertyName = "error_code")]
        internal ErrorType ErrorType { get; set; }
    }
}
