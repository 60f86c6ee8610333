/*
 * Wraps one Message as a general packet. ToBytes writes the header followed by the UTF-8 JSON
 * body, and the second constructor rebuilds the Message from received body bytes.
 */
using System.Text;

namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    class GeneralPacket : PacketBase
    {
        #region Public Properties


        internal Message Body { get; private set; }

        #endregion

        #region Constructors

        internal GeneralPacket(Message message)
            : base(PacketType.General)
        {
            this.Body = message;
        }

        internal GeneralPacket(PacketHeader header, byte[] bytes)
            : base(header)
        {
            if (bytes == null) return;
            this.Body = Message.FromJson(Encoding.UTF8.GetString(bytes));
        }

        #endregion

        internal override byte[] ToBytes()
        {
            byte[] bodyBytes = Encoding.UTF8.GetBytes(this.Body.ToJson());
            // BodyLength is set before the header is serialized so that the header carries it.
            this.Header.BodyLength = bodyBytes.Length;

            // Six bytes are reserved for the header, so PacketHeader.ToBytes must return exactly
            // six. For example, a 100-byte body gives a 106-byte buffer.
            byte[] bytes = new byte[6 + this.Header.BodyLength];
            int offset = 0;

            PacketBase.AppendBytes(this.Header.ToBytes(), bytes, ref offset);
            PacketBase.AppendBytes(bodyBytes, bytes, ref offset);

            return bytes;
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(this.Body.Source) ? this.Body.ToJson()
                : this.Body.Source;
        }
    }
}
