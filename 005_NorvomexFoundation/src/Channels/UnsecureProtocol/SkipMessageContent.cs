/*
 * JSON payload of a skip message: the collection flag, Path under "item_id", ContentType under
 * "item_type", and ID under "record_id".
 */
namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    using Newtonsoft.Json;

    [JsonObject(MemberSerialization.OptIn)]
    internal class SkipMessageContent
    {
        [JsonProperty(PropertyName = "is_collection")]
        internal bool IsCollection { get; set; }

        [JsonProperty(PropertyName = "item_id")]
        internal string Path { get; set; }

        [JsonProperty(PropertyName = "item_type")]
        internal string ContentType { get; set; }

        [JsonProperty(PropertyName = "record_id")]
        internal string ID { get; set; }
    }
}
