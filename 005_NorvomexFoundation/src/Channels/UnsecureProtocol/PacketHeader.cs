/*
 * Six-byte packet header made of a version byte, a type byte and the Int32 body length. ToBytes
 * and Parse use the same offsets.
 */
namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    using System;
    using Core;

    internal class PacketHeader
    {
        #region Length

        internal const int Length = 6;

        #endregion Length

        #region Methods
        
        /// <summary>
        /// Input must be exactly 6 bytes, and a longer buffer is rejected, not truncated.
        /// </summary>
        internal static PacketHeader Parse(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            if (bytes.Length != Length)
            {
                throw new ArgumentException(string.Format("The length of input should be {0}", Length));
            }

            // BitConverter uses the machine's byte order, so on little-endian machines a body
            // length of 300 is stored as 2C 01 00 00.
            var result = new PacketHeader
            {
                Version = bytes[0],
                Type = (PacketType)bytes[1],
                BodyLength = BitConverter.ToInt32(bytes, 2),
            };

            return result;
        }

        #endregion Methods

        #region Properties

        internal byte Version { get; set; }

        internal PacketType Type { get; set; }

        internal int BodyLength { get; set; }

        #endregion Properties

        #region Methods

        internal byte[] ToBytes()
        {
            var bytes = new byte[Length];

            bytes[0] = this.Version;
            // The type is stored in one byte, so only its low 8 bits are kept.
            bytes[1] = (byte)this.Type;
            Array.Copy(BitConverter.GetBytes(this.BodyLength), 0, bytes, 2, 4);

            return bytes;
        }

        #endregion Methods
    }
}
