/*
 * Builds and parses the prepare message of the secure protocol, which carries an ID, a name and an
 * avatar. After the header come the Int32 byte counts of the ID and name, the UTF-16 ID and name,
 * then the avatar as Int32. Parse reads these fields in the order ToBytes writes them, and the
 * constructor derives both counts from the strings.
 */
namespace Norvomex.Foundation.Channels.SecureProtocol
{
    using System;
    using System.IO;
    using System.Text;
    using Core;
    using Helper;

    internal class SecurePrepareMessage : SecureMessageBase
    {
        #region Methods

        /// <summary>
        /// Expects the reader to be just past the header. A zero count gives an empty string, which
        /// the constructor rejects.
        /// </summary>
        internal static SecurePrepareMessage Parse(BinaryReader reader)
        {
            var idLength = reader.ReadInt32();
            var nameLength = reader.ReadInt32();
            var idBytes = ReadCountedBytes(reader, idLength);
            var nameBytes = ReadCountedBytes(reader, nameLength);
            var avatar = (CoreAvatar)reader.ReadInt32();

            return new SecurePrepareMessage(
                Encoding.Unicode.GetString(idBytes),
                Encoding.Unicode.GetString(nameBytes),
                avatar);
        }

        /// <summary>
        /// Reads count bytes in chunks of at most 4096 and returns fewer if the stream ends first.
        /// A negative count throws.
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
        /// Both counts are UTF-16 byte counts, so name "xyz" gives NameLength 6. They are set only
        /// here.
        /// </summary>
        internal SecurePrepareMessage(string id, string name, CoreAvatar avatar)
            : base(CoreSecureMessageType.Prepare)
        {
            if (string.IsNullOrEmpty(id)) 
            {
                throw new ArgumentNullException("id");
            }

            if (string.IsNullOrEmpty(name)) 
            {
                throw new ArgumentNullException("name");
            }

            this.IDLength = Encoding.Unicode.GetByteCount(id);
            this.NameLength = Encoding.Unicode.GetByteCount(name);
            this.ID = id;
            this.Name = name;
            this.Avatar = avatar;
        }

        #endregion Constructors

        #region Properties

        [MessageMember]
        public int IDLength { get; set; }

        [MessageMember]
        public int NameLength { get; set; }

        [MessageMember]
        public string ID { get; set; }

        [MessageMember]
        public string Name { get; set; }

        [MessageMember]
        public CoreAvatar Avatar { get; set; }

        #endregion Properties

        #region Methods

        public override byte[] ToBytes()
        {
            var header = this.Header;

            // The write order must mirror Parse, and the header's length comes from the reflected
            // property sizes.
            using (var stream = new MemoryStream(header.FullMessageLength))
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(header.ToBytes());
                writer.Write(this.IDLength);
                writer.Write(this.NameLength);
                writer.Write(this.ID.ToUnicodeBytes());
                writer.Write(this.Name.ToUnicodeBytes());
                writer.Write((int)this.Avatar);

                return stream.ToArray();
            }
        }

        #endregion Methods
    }
}
