namespace Norvomex.Foundation.Security
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using Norvomex.Foundation.IO;

    /// <summary>
    /// Encrypts what is read from, and decrypts what is written to, the stream it wraps. The data
    /// is XOR-ed with a key stream (AES of a block counter), counted from the first byte that
    /// passes through this stream: the serving side seeks to the requested offset first and the
    /// receiving side appends, so both count from the start of the same response body.
    /// </summary>
    internal class SecureStream : HugeFileStream
    {
        private const int BlockSize = 16;

        private readonly ICryptoTransform transform;
        private readonly byte[] counter = new byte[BlockSize];
        private readonly byte[] keyBlock = new byte[BlockSize];
        private long keyBlockIndex = -1;
        private long processed;

        internal SecureStream(Stream inner, SecurityInfo info)
            : base(inner)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            this.transform = info.CreateStreamTransform();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var read = base.Read(buffer, offset, count);
            this.Apply(buffer, offset, read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            var data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);
            this.Apply(data, 0, count);
            base.Write(data, 0, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.transform.Dispose();
            }

            base.Dispose(disposing);
        }

        private void Apply(byte[] buffer, int offset, int count)
        {
            for (var i = 0; i < count; i++, this.processed++)
            {
                var blockIndex = this.processed / BlockSize;
                if (blockIndex != this.keyBlockIndex)
                {
                    Array.Copy(BitConverter.GetBytes(blockIndex), this.counter, 8);
                    this.transform.TransformBlock(this.counter, 0, BlockSize, this.keyBlock, 0);
                    this.keyBlockIndex = blockIndex;
                }

                buffer[offset + i] ^= this.keyBlock[this.processed % BlockSize];
            }
        }
    }
}
