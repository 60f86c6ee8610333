/*
 * Message of type "contents_session" from the local device to a target device. The
 * SessionMessageContent travels as a JSON string inside the envelope's "message" field. The
 * constructor therefore serializes it into Content, and CreateFormMessageBase parses twice: first
 * the raw text into a SessionMessage, then Content into the content object.
 */
namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    using System;
    using Newtonsoft.Json;
    using NLog;
    using Core;

    [JsonObject(MemberSerialization.OptIn)]
    internal class SessionMessage : Message
    {
        #region Logger

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion Logger

        #region Fileds

        internal const string DefaultMessageType = "contents_session";

        #endregion Fileds

        #region Constructors

        [JsonConstructor]
        private SessionMessage()
        {
        }
        
        /// <summary>
        /// Packet type and subject are not set here, so ToJson leaves them out.
        /// </summary>
        internal SessionMessage(CoreDevice targetdevice, SessionMessageContent messageContent)
            : base(CoreLocalDevice.Instance, targetdevice)
        {
            if (messageContent == null)
            {
                throw new ArgumentNullException("messageContent");
            }

            this.MessageType = DefaultMessageType;
            this.MessageContent = messageContent;
            this.Content = JsonConvert.SerializeObject(messageContent);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Expects a message from Message.FromJson. Any failure in either parsing step is logged
        /// and gives null.
        /// </summary>
        internal static SessionMessage CreateFormMessageBase(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            try
            {
                var result = JsonConvert.DeserializeObject<SessionMessage>(message.Source);
                result.MessageContent = JsonConvert.DeserializeObject<SessionMessageContent>(result.Content);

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

        internal SessionMessageContent MessageContent { get; private set; }

        #endregion Properties
    }
}
