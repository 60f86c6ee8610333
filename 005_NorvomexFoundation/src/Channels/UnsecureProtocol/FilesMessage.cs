/*
 * Carries a batch of file or content-item notifications in one message. The constructor requires
 * at least one entry, fixes the message type, packet type and subject, and serializes the whole
 * sequence as a JSON array into Content. MessageContents is not set there; it is filled only when
 * CreateFormMessageBase parses Source and then the Content array. Each FilesMessageContent keeps
 * its times as millisecond counts on the wire and exposes them as DateTime through conversion
 * properties.
 */
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Helper;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Norvomex.Foundation.Channels.UnsecureProtocol
{

    [JsonObject(MemberSerialization.OptOut)]
    class FilesMessage : Message
    {
        #region Private Member

        internal const string DefaultMessageType = "content_items";
        internal const string DefaultPacketType = "message";
        internal const string DefaultSubject = "notify";
        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructors

        [JsonConstructor]
        private FilesMessage() { }

        internal FilesMessage(CoreDevice targetdevice, IEnumerable<FilesMessageContent> messageContents)
            : base(CoreLocalDevice.Instance, targetdevice)
        {
            // An empty sequence is rejected with the same ArgumentNullException as null. Any() and
            // the later serialization each enumerate the sequence, so a lazy source runs twice.
            if (messageContents == null || !messageContents.Any())
            {
                throw new ArgumentNullException("messageContents");
            }

            this.MessageType = FilesMessage.DefaultMessageType;
            this.PacketType = FilesMessage.DefaultPacketType;
            this.Subject = FilesMessage.DefaultSubject;

            // Serialized with default settings, so null string fields appear as null inside the
            // array.
            this.Content = JsonConvert.SerializeObject(messageContents);
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Internal and without JsonProperty, so it is not part of the wire form; the array travels
        /// only in Content.
        /// </summary>
        internal IEnumerable<FilesMessageContent> MessageContents { get; set; }

        #endregion

        #region Internal Static Methods

        internal static FilesMessage CreateFormMessageBase(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(FilesMessage.DefaultPacketType);
            }
            try
            {
                var filesMessage = JsonConvert.DeserializeObject<FilesMessage>(message.Source);

                // Trailing newline characters are stripped from Content before the array is
                // parsed. A null Content throws here and ends in the logged null return below.
                filesMessage.MessageContents = JsonConvert.DeserializeObject<IEnumerable<FilesMessageContent>>(filesMessage.Content.TrimEnd('\n'));

                return filesMessage;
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
    class FilesMessageContent
    {
        #region Private Member

        /// <summary>
        /// These millisecond fields are protected but still serialized because they carry
        /// JsonProperty. Other code reaches them through LastWriteTimeUtc and SentTimeUtc.
        /// </summary>
        [JsonProperty(PropertyName = "datemodified")]
        protected long ModifyMilliseconds { get; set; }
        [JsonProperty(PropertyName = "last_time")]
        protected long LastTimeMilliseconds { get; set; }
        [JsonProperty(PropertyName = "timestamp")]
        protected long SendDateMilliseconds { get; set; }

        #endregion

        #region Internal Properties

        [JsonProperty(PropertyName = "id")]
        internal string FileID { get; set; }

        [JsonProperty(PropertyName = "ver")]
        internal string Version { get; set; }

        [JsonProperty(PropertyName = "type")]
        internal string FileType { get; set; }

        [JsonProperty(PropertyName = "name")]
        internal string Name { get; set; }

        [JsonProperty(PropertyName = "filepath")]
        internal string Path { get; set; }

        [JsonProperty(PropertyName = "filesize")]
        internal long Size { get; set; }

        [JsonProperty(PropertyName = "has_thumbnail")]
        internal bool HasThumb { get; set; }

        [JsonProperty(PropertyName = "sender")]
        internal string Sender { get; set; }

        [JsonProperty(PropertyName = "rawfilename")]
        internal string RawFileName { get; set; }

        [JsonProperty(PropertyName = "rawfile_ext")]
        internal string Extension { get; set; }

        [JsonProperty(PropertyName = "subtype")]
        internal string Subtype { get; set; }

        [JsonProperty(PropertyName = "filename")]
        internal string FileName { get; set; }

        [JsonProperty(PropertyName = "url")]
        internal string Url { get; set; }

        [JsonProperty(PropertyName = "has_item")]
        internal bool HasItem { get; set; }

        [JsonProperty(PropertyName = "record_id")]
        internal string ID { get; set; }

        [JsonProperty(PropertyName = "record_type")]
        internal CoreItemType ItemType { get; set; }

        [JsonProperty(PropertyName = "autoopen")]
        internal bool IsAutoOpen { get; set; }

        [JsonProperty(PropertyName = "sid")]
        internal string SessionID { get; set; }

        [JsonProperty(PropertyName = "albumname")]
        internal string AlbumName { get; set; }

        [JsonProperty(PropertyName = "albumid")]
        internal long AlbumId { get; set; }

        /// <summary>
        /// Unlike the millisecond fields, time is converted by CoreDateTimeConverter during
        /// serialization itself.
        /// </summary>
        [JsonProperty(PropertyName = "time")]
        [JsonConverter(typeof(CoreDateTimeConverter))]
        internal DateTime ReceiveDate { get; set; }

        #endregion

        #region TimeSendToPc

        internal DateTime LastWriteTimeUtc
        {
            // Reads only datemodified; last_time is written by the setter but never read back
            // here.
            get { return DateTimeExtension.MillisecondsToDateTime(ModifyMilliseconds); }
            // Writes the same millisecond value to both datemodified and last_time, so the two
            // match after a set. A parsed message may still carry different values.
            set { LastTimeMilliseconds = ModifyMilliseconds = DateTimeExtension.DateTimeToMilliseconds(value); }
        }

        internal DateTime SentTimeUtc
        {
            // Maps to timestamp, converted by DateTimeExtension in both directions.
            get { return DateTimeExtension.MillisecondsToDateTime(SendDateMilliseconds); }
            set { SendDateMilliseconds = DateTimeExtension.DateTimeToMilliseconds(value); }
        }

        #endregion
    }
}
