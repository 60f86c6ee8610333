/*
 * Models the folder contents notification, which describes shared folders as records, each with a
 * collection and a recursive tree of entries. Unlike the other messages here, the list is a
 * property of the message itself under contents rather than JSON text in a Content string. So the
 * constructor only stores it, and CreateFormMessageBase needs a single parse of Source. The
 * timestamp on each record and last_modified on each tree node are millisecond counts, exposed as
 * DateTime by conversion properties.
 */
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Helper;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;

namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    [JsonObjectAttribute(MemberSerialization.OptOut)]
    class FolderMessage : Message
    {
        #region Private Member

        internal const string DefaultMessageType = "contents_notify";
        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructors

        [JsonConstructor]
        private FolderMessage() { }

        internal FolderMessage(CoreDevice targetdevice, IEnumerable<FolderMessageContent> messageContents)
            : base(CoreLocalDevice.Instance, targetdevice)
        {
            // Only null is rejected; an empty sequence is accepted and becomes an empty contents
            // array. No packet type or subject is set here.
            if (messageContents == null)
            {
                throw new ArgumentNullException("messageContents");
            }


            this.MessageType = FolderMessage.DefaultMessageType;
            this.MessageContents = messageContents;

        }

        #endregion

        #region Internal Properties

        [JsonProperty(PropertyName = "contents")]
        internal IEnumerable<FolderMessageContent> MessageContents { get; set; }

        #endregion

        #region Internal Static Methods

        internal static FolderMessage CreateFormMessageBase(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            try
            {
                // One parse fills contents and every nested collection and tree. Malformed JSON is
                // logged below and yields null.
                return JsonConvert.DeserializeObject<FolderMessage>(message.Source);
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
    class FolderMessageContent
    {
        #region Private Member

        /// <summary>
        /// Serialized despite being protected because it has JsonProperty; other code uses SendDate
        /// instead.
        /// </summary>
        [JsonProperty(PropertyName = "timestamp")]
        protected long SendDateMilliseconds { get; set; }

        #endregion

        #region Internal Properties

        [JsonProperty(PropertyName = "record_id")]
        internal string ID { get; set; }

        [JsonProperty(PropertyName = "record_type")]
        internal CoreItemType ItemType { get; set; }

        [JsonProperty(PropertyName = "autoopen")]
        internal bool IsAutoOpen { get; set; }

        [JsonProperty(PropertyName = "sid")]
        internal string SessionID { get; set; }

        [JsonProperty(PropertyName = "collection")]
        internal FolderCollection Collection { get; set; }

        internal DateTime SendDate
        {
            get { return DateTimeExtension.MillisecondsToDateTime(SendDateMilliseconds); }
            set { SendDateMilliseconds = DateTimeExtension.DateTimeToMilliseconds(value); }
        }

        #endregion

    }

    [JsonObject(MemberSerialization.OptOut)]
    class FolderCollection
    {
        #region Internal Properties

        [JsonProperty(PropertyName = "id")]
        internal string FileID { get; set; }

        [JsonProperty(PropertyName = "has_thumbnail")]
        internal bool HasThumb { get; set; }

        [JsonProperty(PropertyName = "name")]
        internal string Name { get; set; }

        [JsonProperty(PropertyName = "path")]
        internal string Path { get; set; }

        [JsonProperty(PropertyName = "type")]
        internal string Type { get; set; }

        /// <summary>
        /// item_count and size are longs, so missing values read as 0.
        /// </summary>
        [JsonProperty(PropertyName = "item_count")]
        internal long Count { get; set; }

        [JsonProperty(PropertyName = "size")]
        internal long Size { get; set; }

        [JsonProperty(PropertyName = "version")]
        internal string Version { get; set; }

        /// <summary>
        /// Root of the entry tree. Each ItemContent may hold Children of the same type, to whatever
        /// depth the JSON has.
        /// </summary>
        [JsonProperty(PropertyName = "tree")]
        internal ItemContent Items { get; set; }

        #endregion
    }

    [JsonObject(MemberSerialization.OptOut)]
    class ItemContent
    {

        /// <summary>
        /// The id key is stored as Path.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        internal string Path { get; set; }

        [JsonProperty(PropertyName = "is_collection")]
        internal bool IsCollection { get; set; }

        [JsonProperty(PropertyName = "name")]
        internal string Name { get; set; }

        /// <summary>
        /// Nullable so that a node with no last_modified, or a null one, stays distinguishable from
        /// a real time.
        /// </summary>
        [JsonProperty(PropertyName = "last_modified")]
        protected long? ModifyMilliseconds { get; set; }

        [JsonProperty(PropertyName = "children")]
        internal IEnumerable<ItemContent> Children { get; set; }

        internal DateTime? LastWriteTime
        {
            // A null count maps to a null DateTime; otherwise DateTimeExtension converts the
            // milliseconds.
            get { return ModifyMilliseconds != null ? DateTimeExtension.MillisecondsToDateTime((long)ModifyMilliseconds) : (DateTime?)null; }
            set
            {
                // Setting null clears the count, which is then written as null under default
                // serializer settings.
                if (value != null)
                {
                    ModifyMilliseconds = DateTimeExtension.DateTimeToMilliseconds((DateTime)value);
                }
                else
                {
                    ModifyMilliseconds = null;
                }
            }
        }

    }
}
