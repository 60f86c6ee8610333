namespace Norvomex.Foundation.IO
{
    using System.Collections.Concurrent;

    /// <summary>
    /// Bounded queue of data blocks handed from one reading thread to one writing thread.
    /// </summary>
    internal class DataQueue
    {
        private readonly ConcurrentQueue<byte[]> queue = new ConcurrentQueue<byte[]>();
        private readonly int capacity;

        internal DataQueue(int capacity)
        {
            this.capacity = capacity;
        }

        /// <summary>
        /// Gets whether the queue holds as many blocks as its capacity.
        /// </summary>
        internal bool IsFill
        {
            get { return this.queue.Count >= this.capacity; }
        }

        /// <summary>
        /// Gets whether a block is waiting.
        /// </summary>
        internal bool Available
        {
            get { return !this.queue.IsEmpty; }
        }

        /// <summary>
        /// Adds a block; returns false and keeps nothing when the queue is full.
        /// </summary>
        internal bool Enqueue(byte[] data)
        {
            if (this.IsFill)
            {
                return false;
            }

            this.queue.Enqueue(data);
            return true;
        }

        internal bool TryDequeue(out byte[] data)
        {
            return this.queue.TryDequeue(out data);
        }

        internal void Clear()
        {
            byte[] data;
            while (this.queue.TryDequeue(out data))
            {
            }
        }
    }
}
