/*
 * A header-only packet with no body: ToBytes emits just the header bytes, and the second
 * constructor rebuilds it from a received header.
 */
namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    class HeartBeatPacket : PacketBase
    {
        #region Consturctors

        internal HeartBeatPacket()
            : base(PacketType.HeartBeat) { }

        internal HeartBeatPacket(PacketHeader header)
            : base(header) { }

        #endregion

        internal override byte[] ToBytes()
        {
            return this.Header.ToBytes();
        }
    }
}
