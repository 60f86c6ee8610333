/*
 * JSON payload carried in a session message's content: a count, a session ID under "sid", and a
 * size.
 */
namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    using Newtonsoft.Json;

    [JsonObject(MemberSerialization.OptIn)]
    internal class SessionMessageContent
    {
        [JsonProperty(PropertyName = "count")]
        internal long Count { get; set; }

        [JsonProperty(PropertyName = "sid")]
        internal string SessionID { get; set; }

        [JsonProperty(PropertyName = "size")]
        internal long Size { get; set; }
    }
}
