/*
 * Reads and writes the response message of the secure channel protocol. After the common header,
 * the body holds a 32-bit id byte count, the id as UTF-16, a 64-bit session id, and the crypto
 * code filling the rest. Parse and ToBytes use the same order.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.Core;

namespace Norvomex.Foundation.Channels.SecureProtocol
{
    class SecureResponseMessage : SecureMessageBase
    {
        /// <summary>
        /// length is the body size after the header, and the id must leave room for the two fixed
        /// fields. With length 100 and a 20-byte id, 100 - 4 - 20 - 8 = 68 bytes of crypto code
        /// remain. A body with no crypto code makes the constructor throw.
        /// </summary>
        internal static SecureResponseMessage Parse(BinaryReader reader, int length)
        {
            int idLength = reader.ReadInt32();
            if (idLength < 0 || idLength > length - 4 - 8)
            {
                throw new InvalidDataException("Invalid id length.");
            }
            byte[] idDataBuffer = reader.ReadBytes(idLength);

            long sessionID = reader.ReadInt64();

            int contentLen = length - 4 - idLength - 8;
            byte[] content = reader.ReadBytes(contentLen);
            return new SecureResponseMessage(Encoding.Unicode.GetString(idDataBuffer), sessionID, content);
        }

        internal SecureResponseMessage(string id, long sessionid, byte[] cryptoCode)
            : base(CoreSecureMessageType.Response)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            if (cryptoCode == null || cryptoCode.Length == 0)
            {
                throw new ArgumentNullException("cryptoCode");
            }

            // The UTF-16 byte count, twice the character count: 20 for a 10-character id.
            IDLength = (int)Encoding.Unicode.GetByteCount(id);
            ID = id;
            SessionID = sessionid;
            CryptoCode = cryptoCode;
        }

        [MessageMember]
        public Int32 IDLength
        {
            get;
            set;
        }

        [MessageMember]
        public string ID
        {
            get;
            set;
        }

        [MessageMember]
        public long SessionID
        {
            get;
            set;
        }

        [MessageMember]
        public byte[] CryptoCode
        {
            get;
            set;
        }

        /// <summary>
        /// Writes the header bytes first, then the fields in the order Parse expects; the stream's
        /// initial capacity is only a size hint.
        /// </summary>
        public override byte[] ToBytes()
        {
            SecureMessageHeader head = this.Header;
            using (MemoryStream ms = new MemoryStream(head.FullMessageLength))
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    writer.Write(head.ToBytes());

                    writer.Write(IDLength);
                    writer.Write(ID.ToUnicodeBytes());

                    writer.Write(SessionID);
                    writer.Write(CryptoCode);
                    return ms.ToArray();
                }
            }
        }
    }
}
