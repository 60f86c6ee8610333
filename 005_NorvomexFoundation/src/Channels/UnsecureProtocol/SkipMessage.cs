/*
 * Message from the local device to a target device with message type "content_item_exist", packet
 * type "message" and subject "item_exists". The SkipMessageContent is embedded as a JSON string in
 * the "message" field. The constructor serializes it into Content, and CreateFormMessageBase
 * parses the raw text from Message.Source and then Content back into the content object.
 */
namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    using System;
    using Newtonsoft.Json;
    using NLog;
    using Core;

    [JsonObject(MemberSerialization.OptIn)]
    internal class SkipMessage : Message
    {
        #region Logger

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion Logger

        #region Fileds

        internal const string DefaultMessageType = "content_item_exist";
        internal const string DefaultPacketType = "message";
        internal const string DefaultSubject = "item_exists";

        #endregion Fileds

        #region Constructors

        [JsonConstructor]
        private SkipMessage()
        {
        }

        /// <summary>
        /// A null content throws before any property is set.
        /// </summary>
        internal SkipMessage(CoreDevice targetdevice, SkipMessageContent messageContent)
            : base(CoreLocalDevice.Instance, targetdevice)
        {
            if (messageContent == null)
            {
                throw new ArgumentNullException("messageContent");
            }

            this.MessageType = DefaultMessageType;
            this.PacketType = DefaultPacketType;
            this.Subject = DefaultSubject;
            this.MessageContent = messageContent;
            this.Content = JsonConvert.SerializeObject(messageContent);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Expects a message from Message.FromJson. A failure in either parsing step is logged as
        /// an error and gives null.
        /// </summary>
        internal static SkipMessage CreateFormMessageBase(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(DefaultPacketType);
            }

            try
            {
                var result = JsonConvert.DeserializeObject<SkipMessage>(message.Source);
                result.MessageContent = JsonConvert.DeserializeObject<SkipMessageContent>(result.Content);

                return result;
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "CreateFormMessageBase: Caught unexpected exception.");
            }

            return null;
        }

        #endregion Methods

        #region Properties

        internal SkipMessageContent MessageContent { get; private set; }

        #endregion Properties

    }
}
