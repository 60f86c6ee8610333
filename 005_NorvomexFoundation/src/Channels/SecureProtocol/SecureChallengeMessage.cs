/*
 * Holds a challenge message of the secure protocol and converts it to and from bytes. ToBytes
 * writes the header, then three Int32 byte counts, the UTF-16 ID and name, the avatar as Int32,
 * the Int64 session ID and the crypto code. Parse reads the same fields back in that order,
 * starting after the header. The constructor derives the three counts from the values it is given,
 * and the header's full length comes from SecureMessageBase.Length.
 */
namespace Norvomex.Foundation.Channels.SecureProtocol
{
    using System;
    using System.IO;
    using System.Text;
    using Core;
    using Helper;

    internal class SecureChallengeMessage : SecureMessageBase
    {
        #region Methods

        /// <summary>
        /// Expects the reader to be just past the header. The counts come first because each
        /// variable field is read by its count. An empty ID or name, or a zero crypto count, makes
        /// the constructor throw.
        /// </summary>
        public static SecureChallengeMessage Parse(BinaryReader reader)
        {
            var idLength = reader.ReadInt32();
            var nameLength = reader.ReadInt32();
            var cryptoCodeLength = reader.ReadInt32();

            var idBytes = ReadCountedBytes(reader, idLength);
            var nameBytes = ReadCountedBytes(reader, nameLength);
            var avatar = (CoreAvatar)reader.ReadInt32();
            var sessionID = reader.ReadInt64();
            var cryptoCode = ReadCountedBytes(reader, cryptoCodeLength);

            return new SecureChallengeMessage(
                Encoding.Unicode.GetString(idBytes),
                Encoding.Unicode.GetString(nameBytes),
                avatar,
                sessionID,
                cryptoCode);
        }

        /// <summary>
        /// Reads up to count bytes in chunks of at most 4096 and stops early at end of stream, so a
        /// short stream gives a shorter array instead of an error. For example, count 10000 reads
        /// 4096, 4096, then 1808 bytes. A negative count throws.
        /// </summary>
        private static byte[] ReadCountedBytes(BinaryReader reader, int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }

            using (var buffer = new MemoryStream())
            {
                var chunk = new byte[4096];
                while (buffer.Length < count)
                {
                    var read = reader.Read(chunk, 0, (int)Math.Min(chunk.Length, count - buffer.Length));
                    if (read == 0)
                    {
                        break;
                    }

                    buffer.Write(chunk, 0, read);
                }

                return buffer.ToArray();
            }
        }

        #endregion Methods

        #region Constructors

        /// <summary>
        /// Empty strings are rejected as well as null. The count properties hold UTF-16 byte
        /// counts, two per code unit, so ID "ab" gives IDLength 4. They are set only here and are
        /// not recomputed if ID, Name or CryptoCode changes later.
        /// </summary>
        internal SecureChallengeMessage(string id, string name, CoreAvatar avatar, long sessionid, byte[] cryptoCode)
            : base(CoreSecureMessageType.Challenge)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (cryptoCode == null ||
                cryptoCode.Length == 0)
            {
                throw new ArgumentNullException("cryptoCode");
            }

            this.IDLength = Encoding.Unicode.GetByteCount(id);
            this.NameLength = Encoding.Unicode.GetByteCount(name);
            this.CryptoCodeLength = cryptoCode.Length;
            this.ID = id;
            this.Name = name;
            this.Avatar = avatar;
            this.SessionID = sessionid;
            this.CryptoCode = cryptoCode;
        }

        #endregion Constructors

        #region Properties

        [MessageMember]
        public int IDLength { get; set; }

        [MessageMember]
        public int NameLength { get; set; }

        [MessageMember]
        public int CryptoCodeLength { get; set; }

        [MessageMember]
        public string ID { get; set; }

        [MessageMember]
        public string Name { get; set; }

        [MessageMember]
        public CoreAvatar Avatar { get; set; }

        [MessageMember]
        public long SessionID { get; set; }

        [MessageMember]
        public byte[] CryptoCode { get; set; }

        #endregion Properties

        #region Methods

        public override byte[] ToBytes()
        {
            var header = this.Header;

            // The capacity only preallocates, and ToArray returns just the bytes written. The
            // write order must match Parse.
            using (var stream = new MemoryStream(header.FullMessageLength))
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(header.ToBytes());
                writer.Write(this.IDLength);
                writer.Write(this.NameLength);
                writer.Write(this.CryptoCodeLength);
                writer.Write(this.ID.ToUnicodeBytes());
                writer.Write(this.Name.ToUnicodeBytes());
                writer.Write((int)this.Avatar);
                writer.Write(this.SessionID);
                writer.Write(this.CryptoCode);

                return stream.ToArray();
            }
        }

        #endregion Methods
    }
}
