/*
 * Reads and writes the verify message of the secure channel protocol, which carries an id, an
 * error code and a reason text. After the common header, the body holds a 32-bit id byte count,
 * the id as UTF-16, a 32-bit error code, and the reason. The reason fills the rest of the body
 * with no length prefix, so the reader takes its size from the body size.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Security;

namespace Norvomex.Foundation.Channels.SecureProtocol
{
    class SecureVerifyMessage : SecureMessageBase
    {
        internal static SecureVerifyMessage Parse(BinaryReader reader, int length)
        {
            int idLength = reader.ReadInt32();
            // Room must remain for the error code. With length 60 and a 12-byte id, 60 - 4 - 12 -
            // 4 = 40 bytes of reason remain, which is 20 characters.
            if (idLength < 0 || idLength > length - 4 - 4)
            {
                throw new InvalidDataException("Invalid id length.");
            }
            byte[] idDataBuffer = reader.ReadBytes(idLength);

            int errorCode = reader.ReadInt32();

            int contentLen = length - 4 - idLength - 4;
            byte[] content = reader.ReadBytes(contentLen);
            // The integer is cast to the enum unchecked, so a code with no named value still
            // passes. The decoded reason is never null, so the constructor's lookup is not used
            // when parsing.
            return new SecureVerifyMessage(System.Text.Encoding.Unicode.GetString(idDataBuffer), (CoreSecureErrorCode)errorCode, System.Text.Encoding.Unicode.GetString(content));
        }

        internal SecureVerifyMessage(string id, CoreSecureErrorCode errorCode, string reason = null)
            : base(CoreSecureMessageType.Verify)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            IDLength = (int)Encoding.Unicode.GetByteCount(id);
            ID = id;
            ErrorCode = errorCode;
            // Without an explicit reason, the text is looked up from the error code.
            Reason = reason ?? SecureReasonHelper.GetReasonByErrorCode(ErrorCode);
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
        public CoreSecureErrorCode ErrorCode
        {
            get;
            set;
        }

        [MessageMember]
        public string Reason
        {
            get;
            set;
        }

        /// <summary>
        /// Writes in the order Parse reads. The reason goes last because its length is implied by
        /// the total message size.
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

                    writer.Write((int)ErrorCode);
                    writer.Write(Reason.ToUnicodeBytes());
                    return ms.ToArray();
                }
            }
        }
    }
}
