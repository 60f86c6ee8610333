namespace Norvomex.Foundation.IO
{
    using System;
    using System.IO;

    /// <summary>
    /// Passes every call through to the file stream it wraps, with 64-bit positions, and closes that
    /// stream with itself.
    /// </summary>
    internal class HugeFileStream : Stream
    {
        private readonly Stream inner;

        internal HugeFileStream(Stream inner)
        {
            if (inner == null)
            {
                throw new ArgumentNullException("inner");
            }

            this.inner = inner;
        }

        public override bool CanRead
        {
            get { return this.inner.CanRead; }
        }

        public override bool CanSeek
        {
            get { return this.inner.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return this.inner.CanWrite; }
        }

        public override long Length
        {
            get { return this.inner.Length; }
        }

        public override long Position
        {
            get { return this.inner.Position; }
            set { this.inner.Position = value; }
        }

        public override void Flush()
        {
            this.inner.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.inner.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return this.inner.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            this.inner.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.inner.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.inner.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
