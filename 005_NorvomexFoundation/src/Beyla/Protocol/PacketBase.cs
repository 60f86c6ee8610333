using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace Norvomex.Foundation.Beyla.Protocol
{
    /// <summary>
    /// One post to the telemetry service, and the content of one .bla file: the messages as a UTF-8
    /// JSON array.
    /// </summary>
    public class PacketBase
    {
        public PacketBase()
        {
            Messages = new List<Message>();
        }

        public IList<Message> Messages { get; private set; }

        public byte[] ToBytes()
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Messages));
        }
    }
}
