/*
 * JSON shape of one file entry, with its IDs, path, size, thumbnail flag, last time, names, type
 * and version. The properties are internal, but their JsonProperty attributes let Json.NET read
 * and write them. With opt-in serialization, untagged members would be skipped.
 */
namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    using System;
    using Newtonsoft.Json;

    [JsonObject(MemberSerialization.OptIn)]
    internal class RemoteViewMessageFile
    {
        [JsonProperty(PropertyName = "fileid")]
        internal string FileID { get; set; }

        [JsonProperty(PropertyName = "filepath")]
        internal string FilePath { get; set; }

        [JsonProperty(PropertyName = "filesize")]
        internal long FileSize { get; set; }

        [JsonProperty(PropertyName = "has_thumbnail")]
        internal bool HasThumbnail { get; set; }

        [JsonProperty(PropertyName = "id")]
        internal string ID { get; set; }

        [JsonProperty(PropertyName = "last_time")]
        internal long LastTime { get; set; }

        [JsonProperty(PropertyName = "name")]
        internal string Name { get; set; }

        [JsonProperty(PropertyName = "rawfilename")]
        internal string RawFileName { get; set; }

        [JsonProperty(PropertyName = "type")]
        internal string Type { get; set; }

        [JsonProperty(PropertyName = "ver")]
        internal string Version { get; set; }
    }
}
