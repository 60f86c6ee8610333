/*
 * Describes the JSON returned by cloud discovery: a peers array whose entries carry device_id and
 * ip. With opt-in serialization, only properties marked JsonProperty are bound, including these
 * internal ones.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;



using Norvomex.Foundation.Core;
using Newtonsoft.Json;
using System.Net.NetworkInformation;


namespace Norvomex.Foundation.Discovery
{
	[JsonObject(MemberSerialization.OptIn)]
	class CloudDiscoveryResponse
	{
		[JsonProperty(PropertyName = "peers")]
		internal List<Peer> Peers { get; set; }
	}

	[JsonObject(MemberSerialization.OptIn)]
	class Peer
    {
		[JsonProperty(PropertyName = "device_id")]
		internal string DeviceId { get; set; }

		[JsonProperty(PropertyName = "ip")]
		internal string IP { get; set; }
    }
}
