/*
 * Base of the secure-protocol messages: each subclass sets its message type and writes its own
 * bytes, while the base builds the header. The header's full length comes from Length. Length uses
 * reflection to add the sizes of the properties marked with MessageMemberAttribute on the concrete
 * type to the fixed header size. The header reports that sum, not a count of the bytes ToBytes
 * writes, so a subclass's marked properties and its ToBytes output must stay in step.
 */
namespace Norvomex.Foundation.Channels.SecureProtocol
{
    using System.Reflection;
    using System.Text;
    using Core;

    internal abstract class SecureMessageBase
    {
        #region Constructors

        protected SecureMessageBase(CoreSecureMessageType type)
        {
            this.MessageType = type;
        }

        #endregion Constructors

        #region Fields

        internal const uint Flag = 0xFDFEFDFE;
        internal const int MaxLength = 256;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Builds a new header on every read, so it reflects the current property values. Reserved
        /// is left at 0.
        /// </summary>
        public SecureMessageHeader Header
        {
            get
            {
                return new SecureMessageHeader
                {
                    Flag = Flag,
                    FullMessageLength = this.Length,
                    MessageType = this.MessageType
                };
            }
        }

        public CoreSecureMessageType MessageType { get; private set; }

        /// <summary>
        /// Property order does not matter, only the sum. Example: a string property holding "ab"
        /// adds 4 bytes and an int property adds 4.
        /// </summary>
        public int Length
        {
            get
            {
                var result = SecureMessageHeader.Length;

                foreach (var property in this.GetType().GetProperties())
                {
                    // Properties without the attribute, such as Header, MessageType and Length
                    // itself, are skipped.
                    if (property.GetCustomAttributes(typeof(MessageMemberAttribute), false).Length != 1)
                    {
                        continue;
                    }

                    var type = property.PropertyType;
                    while (true)
                    {
                        if (type == typeof(byte) || type == typeof(sbyte))
                        {
                            result += 1;
                            break;
                        }

                        if (type == typeof(short) || type == typeof(ushort))
                        {
                            result += 2;
                            break;
                        }

                        if (type == typeof(int) || type == typeof(uint))
                        {
                            result += 4;
                            break;
                        }

                        if (type == typeof(long) || type == typeof(ulong))
                        {
                            result += 8;
                            break;
                        }

                        if (type == typeof(string))
                        {
                            var value = property.GetValue(this, null) as string;
                            if (value != null)
                            {
                                result += Encoding.Unicode.GetByteCount(value);
                            }

                            break;
                        }

                        // An enum is counted by its underlying type, so the loop runs again with
                        // that type.
                        if (type.IsEnum)
                        {
                            type = type.GetEnumUnderlyingType();
                            continue;
                        }

                        // Types not matched above add nothing in this loop.
                        break;
                    }

                    // A byte array adds its length. A null array, or an array of another element
                    // type that fails the cast, adds nothing.
                    if (type.IsArray)
                    {
                        var value = property.GetValue(this, null) as byte[];
                        if (value != null)
                        {
                            result += value.Length;
                        }
                    }
                }

                return result;
            }
        }

        #endregion Properties

        #region Methods

        public abstract byte[] ToBytes();

        #endregion Methods
    }
}
