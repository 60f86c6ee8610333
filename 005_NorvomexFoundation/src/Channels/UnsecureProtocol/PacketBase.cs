/*
 * Base of the binary packets in the unsecured protocol. Each packet has a PacketHeader, and the
 * constructors that take a type build a version 1 header.
 */
namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    using System;
    using Core;

    internal abstract class PacketBase
    {
        protected PacketBase(PacketHeader header)
        {
            this.Header = header;
        }

        protected PacketBase(PacketType type)
            : this(type, 0)
        {
        }

        protected PacketBase(PacketType type, int bodyLength)
        {
            this.Header = new PacketHeader { Version = 1, Type = type, BodyLength = bodyLength };
        }

        public PacketHeader Header { get; protected set; }

        internal abstract byte[] ToBytes();

        /// <summary>
        /// Copies all of source at the index and moves the index past it. For example, index 6 and
        /// 10 bytes fill positions 6 to 15 and leave the index at 16.
        /// </summary>
        internal static void AppendBytes(byte[] source, byte[] destination, ref int indexInDestination)
        {
            Array.Copy(source, 0, destination, indexInDestination, source.Length);
            indexInDestination += source.Length;
        }
    }
}
