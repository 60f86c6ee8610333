/*
 * Fixed 16-byte header at the start of each secure message, made of four 4-byte values: the flag,
 * the full message length including the header, the message type and a reserved word. ToBytes
 * writes them in the order Parse reads them, through BinaryWriter and BinaryReader.
 */
namespace Norvomex.Foundation.Channels.SecureProtocol
{
    using System;
    using System.IO;
    using Core;

    [Serializable]
    internal class SecureMessageHeader
    {
        #region Fields

        internal const int Length = 16;
        #endregion Fields

        #region Methods

        public static SecureMessageHeader Parse(BinaryReader reader)
        {
            return new SecureMessageHeader
            {
                Flag = reader.ReadUInt32(),
                FullMessageLength = reader.ReadInt32(),
                MessageType = (CoreSecureMessageType)reader.ReadInt32(),
                Reserved = reader.ReadUInt32(),
            };
        }

        #endregion Methods

        #region Properties

        public uint Flag { get; set; }

        public int FullMessageLength { get; set; }

        /// <summary>
        /// Length of the body alone, so a full length of 40 gives 24.
        /// </summary>
        public int MessageLength
        {
            get
            {
                return this.FullMessageLength - Length;
            }
        }

        public CoreSecureMessageType MessageType { get; set; }

        public uint Reserved { get; set; }

        #endregion Properties

        #region Methods

        public byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(this.Flag);
                writer.Write(this.FullMessageLength);
                // The type goes on the wire as Int32, matching the cast in Parse.
                writer.Write((int)this.MessageType);
                writer.Write(this.Reserved);

                return stream.ToArray();
            }
        }

        #endregion Methods
    }
}
