using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NLog;
using Norvomex.Foundation.Channels.SecureProtocol;

namespace Norvomex.Foundation.Channels
{
    /// <summary>
    /// Channel of the secure pairing port: each frame is a 16-byte SecureMessageHeader followed by
    /// MessageLength body bytes. Messages go out in order from a send queue.
    /// </summary>
    internal class SecureChannel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly TcpClient client;
        private readonly BackgroundWorker readWorker;
        private readonly BackgroundWorker sendWorker;
        private readonly Queue<Norvomex.Foundation.Helper.Tuple<SecureMessageBase, Action>> sendQueue;
        private readonly AutoResetEvent signal = new AutoResetEvent(false);
        private bool closed;

        internal event EventHandler<SecureMessageReceivedEventArgs> MessageReceived;

        internal SecureChannel(TcpClient client)
        {
            if (client == null) { throw new ArgumentNullException("client"); }

            this.client = client;
            RemoteIPEndPoint = client.Client.RemoteEndPoint as IPEndPoint;
            sendQueue = new Queue<Norvomex.Foundation.Helper.Tuple<SecureMessageBase, Action>>();

            readWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            readWorker.DoWork += ReceiveMessage;
            readWorker.RunWorkerAsync();

            sendWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            sendWorker.DoWork += SendMessage;
            sendWorker.RunWorkerAsync();
        }

        internal IPEndPoint RemoteIPEndPoint { get; private set; }

        internal void SendAsync(SecureMessageBase message, Action callback = null)
        {
            lock (sendQueue)
            {
                sendQueue.Enqueue(new Norvomex.Foundation.Helper.Tuple<SecureMessageBase, Action>(message, callback));
            }
            signal.Set();
        }

        private void SendMessage(object sender, DoWorkEventArgs args)
        {
            var worker = (BackgroundWorker)sender;
            while (!worker.CancellationPending)
            {
                Norvomex.Foundation.Helper.Tuple<SecureMessageBase, Action> next = null;
                lock (sendQueue)
                {
                    if (sendQueue.Count > 0)
                    {
                        next = sendQueue.Dequeue();
                    }
                }

                if (next == null)
                {
                    signal.WaitOne();
                    continue;
                }

                try
                {
                    Logger.Trace("SendMessage: {0}", next.Item1.MessageType);
                    client.Client.Send(next.Item1.ToBytes());
                    if (next.Item2 != null)
                    {
                        next.Item2();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "SendMessage: Caught unexpected exception.");
                    Close();
                }
            }
        }

        private void ReceiveMessage(object sender, DoWorkEventArgs args)
        {
            var worker = (BackgroundWorker)sender;
            try
            {
                while (!worker.CancellationPending)
                {
                    var headerBytes = Receive(SecureMessageHeader.Length);
                    if (headerBytes == null) { break; }

                    SecureMessageHeader header;
                    using (var reader = new BinaryReader(new MemoryStream(headerBytes)))
                    {
                        header = SecureMessageHeader.Parse(reader);
                    }

                    if (header.Flag != SecureMessageBase.Flag || header.MessageLength < 0)
                    {
                        Logger.Warn("ReceiveMessage: Invalid header, flag {0:X}, length {1}.", header.Flag, header.FullMessageLength);
                        break;
                    }

                    var body = Receive(header.MessageLength);
                    if (body == null) { break; }

                    Logger.Trace("ReceiveMessage: {0}, {1} bytes.", header.MessageType, body.Length);
                    var handler = MessageReceived;
                    if (handler != null)
                    {
                        try
                        {
                            handler(this, new SecureMessageReceivedEventArgs(header, body));
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "ReceiveMessage: The message could not be handled.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "ReceiveMessage: The channel stopped receiving.");
            }

            Close();
        }

        private byte[] Receive(int length)
        {
            var data = new byte[length];
            var amount = 0;
            while (amount < length)
            {
                var read = client.Client.Receive(data, amount, length - amount, SocketFlags.None);
                if (read == 0)
                {
                    return null;
                }

                amount += read;
            }

            return data;
        }

        internal void Close()
        {
            lock (sendQueue)
            {
                if (closed) { return; }

                closed = true;
                sendQueue.Clear();
            }

            readWorker.CancelAsync();
            sendWorker.CancelAsync();
            signal.Set();
            try
            {
                client.Close();
            }
            catch
            {
            }
        }
    }

    internal class SecureMessageReceivedEventArgs : EventArgs
    {
        internal SecureMessageReceivedEventArgs(SecureMessageHeader header, byte[] rawMessage)
        {
            Header = header;
            RawMessage = rawMessage;
        }

        internal SecureMessageHeader Header { get; private set; }

        /// <summary>
        /// The message body, without the header.
        /// </summary>
        internal byte[] RawMessage { get; private set; }
    }
}
