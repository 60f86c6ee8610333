namespace Norvomex.Foundation.WaitFile
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using NLog;
    using Norvomex.Foundation.Core;

    /// <summary>
    /// Files handed to the client before a peer is connected, waiting to be sent. The running
    /// client serves the queue on a loopback port, kept in WaitFile.port under the data folder, so
    /// that a later start hands its files to it (Send) instead of queuing them in its own process.
    /// </summary>
    public class WaitFileServer
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static readonly string PortFile = Path.Combine(ConfigurationManager.DataLocation, "WaitFile.port");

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

        /// <summary>
        /// Serves the queue to later starts: each one connects and writes its paths, one a line,
        /// and they are queued in that order, as the paths given to this start are.
        /// </summary>
        public void Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Directory.CreateDirectory(ConfigurationManager.DataLocation);
            File.WriteAllText(PortFile, ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            new Thread(() => Serve(listener)) { IsBackground = true, Name = "WaitFileServer" }.Start();
        }

        private void Serve(TcpListener listener)
        {
            while (true)
            {
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                    {
                        string file;
                        while ((file = reader.ReadLine()) != null)
                        {
                            Add(file);
                        }
                    }
                }
                catch (IOException e)
                {
                    Logger.Warn(e, "Serve: a later start's files were cut short");
                }
            }
        }

        /// <summary>
        /// Hands the files to the client already running for this user. Returns false when no
        /// client serves them, that is when this start is the first.
        /// </summary>
        public static bool Send(IEnumerable<string> files)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, int.Parse(File.ReadAllText(PortFile)));
                    using (var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)))
                    {
                        foreach (string file in files)
                        {
                            writer.WriteLine(file);
                        }
                    }
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (SocketException)
            {
                return false;
            }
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
