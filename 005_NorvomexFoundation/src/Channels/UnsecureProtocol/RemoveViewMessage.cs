/*
 * Describes one folder view as JSON: the folder's own attributes, plus its subfolders under
 * containers and its files under items. ToJson writes it with null values left out.
 * RemoteViewMessageFolder repeats the same attributes for each listed subfolder, without further
 * nesting.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    [JsonObject(MemberSerialization.OptOut)]
    class RemoveViewMessage
    {
        /// <summary>
        /// These internal members are serialized only because each carries JsonProperty.
        /// </summary>
        [JsonProperty(PropertyName = "containers")]
        internal IEnumerable<RemoteViewMessageFolder> MessageFolders { get; set; }

        [JsonProperty(PropertyName = "items")]
        internal IEnumerable<RemoteViewMessageFile> MessageFiles { get; set; }

        [JsonProperty(PropertyName = "filepath")]
        internal string FilePath { get; set; }

        [JsonProperty(PropertyName = "has_thumbnail")]
        internal bool HasThumbnail { get; set; }

        [JsonProperty(PropertyName = "id")]
        internal string ID { get; set; }

        [JsonProperty(PropertyName = "isloaded")]
        internal bool IsLoaded { get; set; }

        [JsonProperty(PropertyName = "isroot")]
        internal bool IsRoot { get; set; }

        [JsonProperty(PropertyName = "isvolume")]
        internal bool IsVolume { get; set; }

        [JsonProperty(PropertyName = "name")]
        internal string Name { get; set; }

        [JsonProperty(PropertyName = "type")]
        internal string Type { get; set; }

        [JsonProperty(PropertyName = "ver")]
        internal string Version { get; set; }

        /// <summary>
        /// NullValueHandling.Ignore drops null strings and null lists, so a view with no files
        /// sends no items key at all. The bool flags are never null and are always written.
        /// </summary>
        internal string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            });
        }
    }

    /// <summary>
    /// Has no containers or items lists, so a listed subfolder carries only its own attributes and
    /// none of its contents.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    class RemoteViewMessageFolder
    {
        [JsonProperty(PropertyName = "filepath")]
        internal string FilePath { get; set; }

        [JsonProperty(PropertyName = "has_thumbnail")]
        internal bool HasThumbnail { get; set; }

        [JsonProperty(PropertyName = "id")]
        internal string ID { get; set; }

        [JsonProperty(PropertyName = "isloaded")]
        internal bool IsLoaded { get; set; }

        [JsonProperty(PropertyName = "isroot")]
        internal bool IsRoot { get; set; }

        [JsonProperty(PropertyName = "isvolume")]
        internal bool IsVolume { get; set; }

        [JsonProperty(PropertyName = "name")]
        internal string Name { get; set; }

        [JsonProperty(PropertyName = "type")]
        internal string Type { get; set; }

        [JsonProperty(PropertyName = "ver")]
        internal string Version { get; set; }
    }
}
