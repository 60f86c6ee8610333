/*
 * Models the control message, which carries a command plus a JSON parameter block, along with the
 * content shapes that block can take. When sending, the constructor records the Command and
 * serializes the content into Param. When receiving, CreateFormMessageBase parses Source, then
 * parses Param as plain ControlMessageContent to read its type. For a photo type it parses Param
 * again as ControlPhotoMessageContent, whose extra fields carry a photo list, indexes, items and a
 * SaveContent. FeatureType is derived from that type during parsing rather than read from the
 * wire.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Norvomex.Foundation.Core;

namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    [JsonObject(MemberSerialization.OptOut)]
    class ControlMessage : Message
    {
        #region Private Members

        internal const string DefaultMessageType = "control_message";
        internal const string DefaultPacketType = "message";
        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructors

        [JsonConstructor]
        private ControlMessage() { }

        internal ControlMessage(CoreDevice targetdevice, ControlMessageContent content, Command command)
            : base(CoreLocalDevice.Instance, targetdevice)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            this.MessageType = ControlMessage.DefaultMessageType;
            this.PacketType = ControlMessage.DefaultPacketType;
            this.MessageContent = content;
            this.Command = command;
            // Param is the content's JSON. With default settings, unset nullable fields such as
            // permit are written as null.
            this.Param = Newtonsoft.Json.JsonConvert.SerializeObject(content);
        }

        #endregion

        #region Internal Properties

        [JsonProperty(PropertyName = "command")]
        internal Command Command { get; set; }

        [JsonProperty(PropertyName = "param")]
        internal string Param { get; set; }

        /// <summary>
        /// This property and FeatureType are internal and have no JsonProperty, so Json.NET leaves
        /// them out of the wire form. CreateFormMessageBase fills both in.
        /// </summary>
        internal ControlMessageContent MessageContent { get; set; }

        internal CoreFileType FeatureType { get; private set; }

        #endregion

        #region Internal Static Methods

        internal static ControlMessage CreateFormMessageBase(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(ControlMessage.DefaultPacketType);
            }
            try
            {
                var controlMessage = JsonConvert.DeserializeObject<ControlMessage>(message.Source);
                // This first pass uses the base type only to read the type field; photo-specific
                // fields are ignored at this point.
                controlMessage.MessageContent = JsonConvert.DeserializeObject<ControlMessageContent>(controlMessage.Param);
                var type = controlMessage.MessageContent.Type;
                // A null type falls to the default branch like any unknown value. It is logged,
                // FeatureType keeps its default, and the message is still returned.
                switch (type)
                {
                    case "ppt":
                        // PPT content needs only the base fields, so the first parse is kept.
                        controlMessage.FeatureType = CoreFileType.PPT;
                        break;
                    case "photo":
                        // Param is parsed again as the derived type so that photo fields survive.
                        // For example, type "photo" with count 3 yields a
                        // ControlPhotoMessageContent with Count 3 and FeatureType Photo.
                        controlMessage.MessageContent = JsonConvert.DeserializeObject<ControlPhotoMessageContent>(controlMessage.Param);
                        controlMessage.FeatureType = CoreFileType.Photo;
                        break;
                    default:
                        Logger.Warn("CreateFormMessageBase: Unhandled type: {0}", type);
                        break;
                }

                return controlMessage;
            }
            catch (Exception ex)
            {
                // Any parse error, including a Param that is not valid JSON, is logged and
                // produces a null result instead of an exception.
                Logger.Error(ex, "CreateFormMessageBase: Caught unexpected exception.");
            }
            return null;
        }



        #endregion
    }

    [JsonObject(MemberSerialization.OptOut)]
    class ControlMessageContent
    {
        internal const string FileType = "file";

        /// <summary>
        /// Nullable so that a message which omits permit or result can be told apart from one that
        /// sends 0.
        /// </summary>
        [JsonProperty(PropertyName = "permit")]
        public int? Permit { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "result")]
        public int? Result { get; set; }

        [JsonProperty(PropertyName = "content_id")]
        public string ContentID { get; set; }

        [JsonProperty(PropertyName = "file_path")]
        public string FilePath { get; set; }

        /// <summary>
        /// Ready-made content whose Type matches FileType: Permit 1 and Result 1 here, Permit 0 and
        /// Result 2 in RejectContent. Both are static and mutable, so changing a property changes
        /// every later message built from them.
        /// </summary>
        internal static ControlMessageContent PermitContent = new ControlMessageContent
        {
            Permit = 1,
            Result = 1,
            Type = "file"
        };

        internal static ControlMessageContent RejectContent = new ControlMessageContent
        {
            Permit = 0,
            Result = 2,
            Type = "file"
        };
    }

    /// <summary>
    /// Extends the base content so that one JSON object holds both the shared fields and the photo
    /// fields. Its integer fields are not nullable, so a missing field reads as 0.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    class ControlPhotoMessageContent : ControlMessageContent
    {
        [JsonProperty(PropertyName = "list_id")]
        public string ListID { get; set; }

        [JsonProperty(PropertyName = "height")]
        public int Height { get; set; }

        [JsonProperty(PropertyName = "width")]
        public int Width { get; set; }

        [JsonProperty(PropertyName = "start_index")]
        public int StartIndex { get; set; }

        [JsonProperty(PropertyName = "end_index")]
        public int EndIndex { get; set; }

        [JsonProperty(PropertyName = "play_index")]
        public int PlayIndex { get; set; }

        [JsonProperty(PropertyName = "count")]
        public int Count { get; set; }

        [JsonProperty(PropertyName = "items")]
        public List<PhotoItem> Items { get; set; }

        [JsonProperty(PropertyName = "position")]
        public int Position { get; set; }

        /// <summary>
        /// A nested object rather than a JSON string, so it is parsed in the same pass as the rest
        /// of Param.
        /// </summary>
        [JsonProperty(PropertyName = "content")]
        public SaveContent Content { get; set; }

    }

    [JsonObject(MemberSerialization.OptOut)]
    class SaveContent
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string ID { get; set; }

        [JsonProperty(PropertyName = "ver")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "has_thumbnail")]
        public bool HasThumbnail { get; set; }

        /// <summary>
        /// photoid is an int here but a long in PhotoItem. A value beyond the int range fails this
        /// parse, which CreateFormMessageBase turns into a null result.
        /// </summary>
        [JsonProperty(PropertyName = "photoid")]
        public int PhotoID { get; set; }

        [JsonProperty(PropertyName = "showname")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "filepath")]
        public string FilePath { get; set; }

        [JsonProperty(PropertyName = "rawfilename")]
        public string RawFileName { get; set; }

        [JsonProperty(PropertyName = "filesize")]
        public long Size { get; set; }

        /// <summary>
        /// datemodified is read and written through CoreDateTimeConverter instead of Json.NET's
        /// default date handling.
        /// </summary>
        [JsonProperty(PropertyName = "datemodified"), JsonConverter(typeof(Foundation.Helper.CoreDateTimeConverter))]
        public DateTime LastModified { get; set; }

        [JsonProperty(PropertyName = "albumid")]
        public long AlbumID { get; set; }

        [JsonProperty(PropertyName = "orientation")]
        public int Orientation { get; set; }
    }

    [JsonObject(MemberSerialization.OptOut)]
    class PhotoItem
    {
        [JsonProperty(PropertyName = "type")]
        public string FileType { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string FileID { get; set; }

        [JsonProperty(PropertyName = "photoid")]
        public long PhotoID { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "showname")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "rawfilename")]
        public string RawName { get; set; }

        [JsonProperty(PropertyName = "filepath")]
        public string Path { get; set; }

        [JsonProperty(PropertyName = "orientation")]
        public int Orientation { get; set; }

        [JsonProperty(PropertyName = "ver")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "datemodified"), JsonConverter(typeof(Foundation.Helper.CoreDateTimeConverter))]
        public DateTime LastWriteTime { get; set; }

        [JsonProperty(PropertyName = "has_thumbnail")]
        public bool HasThumbnail { get; set; }

        [JsonProperty(PropertyName = "filesize")]
        public long Size { get; set; }

        [JsonProperty(PropertyName = "albumid")]
        public long AlbumID { get; set; }

        [JsonProperty(PropertyName = "albumname")]
        public string AlbumName { get; set; }
    }

}
