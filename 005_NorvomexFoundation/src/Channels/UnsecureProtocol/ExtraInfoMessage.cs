/*
 * JSON object with one string property, serialized under the key "pcmask".
 */
namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    using Newtonsoft.Json;

    [JsonObject(MemberSerialization.OptIn)]
    internal class ExtraInfoMessage
    {
        [JsonProperty(PropertyName = "pcmask")]
        public string PCMask { get; set; }
    }
}
