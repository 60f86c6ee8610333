/*
 * Groups events under one header for JSON output; opt-in serialization means only the header and
 * the flattened events string are written.
 */
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Norvomex.Foundation.Beyla.Protocol
{
    [Newtonsoft.Json.JsonObject(MemberSerialization = Newtonsoft.Json.MemberSerialization.OptIn)]
    public class Message
    {
        [Newtonsoft.Json.JsonConstructor]
        public Message() { }
        /// <summary>
        /// Each message gets a fresh header copy, with its own commit id and commit time.
        /// </summary>
        public Message(CoreLocalDevice device)
            : this()
        {
            Head = new MessageHeader(device);
            EventArr = new List<Event>();
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "header")]
        public MessageHeader Head { get; set; }


        /// <summary>
        /// The record of each non-null event, each followed by a newline. EventArr itself has no
        /// JsonProperty, so it is not serialized.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "events")]
        public string Events
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                string s = "{0}\n";
                foreach (var x in EventArr)
                {
                    if (x != null)
                    {
                        sb.AppendFormat(s, x.ToString());
                    }
                }
                return sb.ToString();
            }
        }

        public IList<Event> EventArr { get; set; }

    }
}
