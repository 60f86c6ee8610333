/*
 * Holds one telemetry event and renders it as a single record of fields, each followed by a \x01
 * byte. The fields are the timestamp, type, name, label and value, then seven name/value parameter
 * pairs, an empty field and the serial number: 21 fields in all.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Norvomex.Foundation.Core;

namespace Norvomex.Foundation.Beyla.Protocol
{
    public class Event
    {
        public string SerialNumber;
        /// <summary>
        /// Fixed number of parameter slots; the record always has this many pairs, whatever the
        /// list holds.
        /// </summary>
        private const int MaxParamLength = 7;
        public long Create_date { get; set; }
        public int Type { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
        public List<EventParam> EventVars { get; set; }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}\x01", Create_date);
            sb.AppendFormat("{0}\x01", Type);
            sb.AppendFormat("{0}\x01", Name);
            sb.AppendFormat("{0}\x01", Label);
            sb.AppendFormat("{0}\x01", Value);

            for (int i = 0; i < MaxParamLength; i++)
            {
                if (i < EventVars.Count)
                {
                    var varible = EventVars[i];
                    // A pair whose name or value is blank after trimming is written as two empty
                    // fields, which keeps later fields in place. Parameters past the seventh are
                    // dropped, and a single parameter gives its own pair followed by six empty
                    // pairs.
                    if (string.IsNullOrEmpty(varible.Name.Trim()) || string.IsNullOrEmpty(varible.Value.Trim()))
                    {
                        sb.AppendFormat("{0}\x01", string.Empty);
                        sb.AppendFormat("{0}\x01", string.Empty);
                    }
                    else
                    {
                        sb.AppendFormat("{0}\x01", varible.Name);
                        sb.AppendFormat("{0}\x01", varible.Value);
                    }
                }
                else
                {
                    sb.AppendFormat("{0}\x01", string.Empty);
                    sb.AppendFormat("{0}\x01", string.Empty);
                }
            }
            sb.AppendFormat("{0}\x01", string.Empty);
            sb.AppendFormat("{0}\x01", SerialNumber);
            return sb.ToString();
        }
    }
}
