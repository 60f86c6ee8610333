namespace Norvomex.Foundation.WaitFile
{
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// Files handed to the client before a peer is connected, waiting to be sent.
    /// </summary>
    public class WaitFileServer
    {
        private static readonly WaitFileServer instance = new WaitFileServer();

        private readonly ConcurrentQueue<string> files = new ConcurrentQueue<string>();

        private WaitFileServer()
        {
        }

        public static WaitFileServer Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Raised after a file is queued.
        /// </summary>
        public event EventHandler AddFile;

        public int FileCount
        {
            get { return files.Count; }
        }

        public void Add(string file)
        {
            files.Enqueue(file);
            var handler = AddFile;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Takes the oldest file off the queue, or returns null when it is empty.
        /// </summary>
        public string GetFile()
        {
            string file;
            return files.TryDequeue(out file) ? file : null;
        }

        public void Clear()
        {
            string file;
            while (files.TryDequeue(out file))
            {
            }
        }
    }
}
