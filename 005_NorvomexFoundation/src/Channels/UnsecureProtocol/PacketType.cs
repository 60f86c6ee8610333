namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    /// <summary>
    /// Second byte of a PacketHeader.
    /// </summary>
    internal enum PacketType : byte
    {
        General = 1,
        HeartBeat = 2
    }
}
