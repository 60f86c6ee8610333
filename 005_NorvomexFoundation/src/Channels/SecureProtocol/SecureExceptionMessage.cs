/*
 * Carries an error report in the secure protocol: an ID, an error code and a reason text. ToBytes
 * writes the header, the Int32 ID byte count, the UTF-16 ID, the error code as Int32, then the
 * reason. The reason has no count of its own, so Parse takes the body length from its caller and
 * gives the reason whatever bytes remain.
 */
namespace Norvomex.Foundation.Channels.SecureProtocol
{
    using System;
    using System.IO;
    using System.Text;
    using Core;
    using Helper;
    using Security;

    internal class SecureExceptionMessage : SecureMessageBase
    {
        #region Methods

        /// <summary>
        /// Expects the reader to be just past the header, with length being the body size that the
        /// reason's size is worked out from.
        /// </summary>
        internal static SecureExceptionMessage Parse(BinaryReader reader, int length)
        {
            var idLength = reader.ReadInt32();
            var idBytes = ReadCountedBytes(reader, idLength);
            var errorCode = reader.ReadInt32();
            // The ID length prefix, the ID bytes and the error code are taken off length; what is
            // left is the reason.
            var dataLength = length - sizeof(int) - idLength - sizeof(int);
            // Example: length 30 with idLength 6 leaves 30 - 4 - 6 - 4 = 16 reason bytes. If
            // length is smaller than the fields before the reason, dataLength is negative and
            // ReadCountedBytes throws.
            var reasonBytes = ReadCountedBytes(reader, dataLength);

            return new SecureExceptionMessage(
                Encoding.Unicode.GetString(idBytes),
                (CoreSecureErrorCode)errorCode,
                Encoding.Unicode.GetString(reasonBytes));
        }

        /// <summary>
        /// Reads up to count bytes in chunks of at most 4096 and returns fewer if the stream ends
        /// first. A negative count throws.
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
        /// Only a null reason is replaced by the helper's text for the error code, and an empty
        /// string is kept as it is. Parse always passes a string, so a parsed message keeps the
        /// reason it was sent with, even when that reason is empty.
        /// </summary>
        internal SecureExceptionMessage(string id, CoreSecureErrorCode errorCode, string reason = null)
            : base(CoreSecureMessageType.Exception)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            this.ID = id;
            this.IDLength = Encoding.Unicode.GetByteCount(this.ID);
            this.ErrorCode = errorCode;
            this.Reason = reason ?? SecureReasonHelper.GetReasonByErrorCode(errorCode);
        }

        #endregion Constructors

        #region Properties

        [MessageMember]
        public int IDLength { get; set; }

        [MessageMember]
        public string ID { get; set; }

        [MessageMember]
        public CoreSecureErrorCode ErrorCode { get; set; }

        [MessageMember]
        public string Reason { get; set; }

        #endregion Properties

        #region Methods

        public override byte[] ToBytes()
        {
            var header = this.Header;

            using (var stream = new MemoryStream(header.FullMessageLength))
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(header.ToBytes());
                writer.Write(this.IDLength);
                writer.Write(this.ID.ToUnicodeBytes());
                writer.Write((int)this.ErrorCode);
                writer.Write(this.Reason.ToUnicodeBytes());

                return stream.ToArray();
            }
        }

        #endregion Methods
    }
}
