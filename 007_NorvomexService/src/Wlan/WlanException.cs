/*
 * ApplicationException subclass with no members of its own; each constructor passes its message,
 * inner exception or serialized data straight to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace Norvomex.Service.Wlan
{
    [Serializable()]
    public class WlanException : ApplicationException
    {
        public WlanException()
            : base()
        {
        }

        public WlanException(string message)
            : base(message)
        {
        }

        public WlanException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected WlanException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
