/*
 * Wraps one connected TcpClient as a framed, two-way message channel. The constructor starts a
 * background reader that pulls a 6-byte header and, for general packets, its body, then raises
 * MessageReceived with the decoded message. A background sender drains a locked queue that
 * SendAsync fills, and an AutoResetEvent wakes it. A timer sends a bodyless heartbeat header every
 * 10 seconds, and a 30-second timeout timer, on which Receive calls Restart after each complete
 * read, faults the channel when it elapses while Running. Send and receive failures funnel into
 * OnFaulted, which calls Close and then raises Faulted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using NLog;
using Norvomex.Foundation.Channels.UnsecureProtocol;
using Norvomex.Foundation.Helper;
using Timer = System.Timers.Timer;

namespace Norvomex.Foundation.Channels
{
    internal class CommandChannel
    {
        /// <summary>
        /// Close acts only from Running and moves through Closing to Closed; OnFaulted then
        /// overwrites the state with Faulted.
        /// </summary>
        private enum State
        {
            Running,
            Closing,
            Closed,
            Faulted
        }

        internal System.Net.IPEndPoint RemoteIPEndPoint { get; set; }

        internal System.Net.IPEndPoint LocalIPEndPoint
        {
            // Read from the live socket on each access, while RemoteIPEndPoint is captured once in
            // the constructor.
            get { return this.client.Client.LocalEndPoint as IPEndPoint; }
        }

        internal event EventHandler<MessageReceivedEventArgs> MessageReceived;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly TcpClient client;
        private readonly BackgroundWorker readWorker;
        private readonly BackgroundWorker sendWorker;
        /// <summary>
        /// Each entry pairs a packet with an optional callback that runs after that packet is sent;
        /// every access locks the queue object itself.
        /// </summary>
        private readonly Queue<Norvomex.Foundation.Helper.Tuple<GeneralPacket, Action>> sendQueue;
        /// <summary>
        /// SendAsync sets it after enqueueing and Close sets it after cancelling, so the blocked
        /// send worker wakes in both cases.
        /// </summary>
        private readonly AutoResetEvent signal = new AutoResetEvent(false);

        private readonly Timer heartbeatTimer;
        private const double HeartbeatInterval = 10000;

        /// <summary>
        /// Not readonly because Close sets it to null, and Receive checks for null before using it.
        /// </summary>
        private Timer timeoutTimer;
        private const double TimeoutInterval = 30000;

        private const int ReceiveChunkSize = 8192;

        private State state;

        /// <summary>
        /// A plain delegate field, raised by OnFaulted after Close has run.
        /// </summary>
        internal EventHandler Faulted;

        internal CommandChannel(TcpClient client)
        {
            if (client == null) { throw new ArgumentNullException("client"); }

            this.client = client;
            RemoteIPEndPoint = client.Client.RemoteEndPoint as IPEndPoint;

            sendQueue = new Queue<Norvomex.Foundation.Helper.Tuple<GeneralPacket, Action>>();

            readWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            readWorker.DoWork += ReceiveMessage;
            readWorker.RunWorkerAsync();

            sendWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            sendWorker.DoWork += SendMessage;
            sendWorker.RunWorkerAsync();

            heartbeatTimer = new Timer(HeartbeatInterval);
            heartbeatTimer.Elapsed += SendHeartbeat;
            heartbeatTimer.Start();

            // Created but not started here; Receive calls Restart on it after each completed read.
            timeoutTimer = new Timer(TimeoutInterval);
            timeoutTimer.Elapsed += OnTimeout;

            state = State.Running;
        }

        /// <summary>
        /// Returns as soon as the packet is queued, before any bytes go out; the callback later
        /// runs on the send worker thread, and only after a successful Send.
        /// </summary>
        internal void SendAsync(Message message, Action callback = null)
        {
            var packet = new GeneralPacket(message);
            lock (sendQueue)
            {
                sendQueue.Enqueue(new Norvomex.Foundation.Helper.Tuple<GeneralPacket, Action>(packet, callback));
            }
            signal.Set();
        }

        /// <summary>
        /// Runs on a timer thread every 10 seconds and writes the header straight to the socket,
        /// bypassing the send queue.
        /// </summary>
        private void SendHeartbeat(object sender, ElapsedEventArgs args)
        {
            if (state != State.Running)
            {
                return;
            }

            var header = new PacketHeader { BodyLength = 0, Type = PacketType.HeartBeat, Version = 1 };
            var data = header.ToBytes();

            try
            {
                if (client.Connected)
                {
                    client.Client.Send(data);
                    Logger.Trace("SendHeartbeat: Sent.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "SendHeartbeat: Caught unexpected exception.");
                // A failed heartbeat faults the channel in the same way a failed data send does.
                OnFaulted();
            }
        }

        /// <summary>
        /// Drains the queue, then blocks on signal until SendAsync or Close sets it, and leaves the
        /// outer loop once CancellationPending is true.
        /// </summary>
        private void SendMessage(Object sender, DoWorkEventArgs args)
        {
            var worker = sender as BackgroundWorker;
            if (worker == null) { return; }

            while (!worker.CancellationPending)
            {
                while (sendQueue.Count > 0) //竞态条件:必须先bind send event, 再异步发送
                {
                    Norvomex.Foundation.Helper.Tuple<GeneralPacket, Action> next;
                    lock (sendQueue)
                    {
                        if (sendQueue.Count == 0) { break; }
                        // Peek rather than Dequeue: the entry stays queued until Send and its
                        // callback finish, so concurrent SendAsync calls only add entries behind
                        // it.
                        next = sendQueue.Peek();
                    }
                    GeneralPacket packet = next.Item1;
                    Action callback = next.Item2;
                    Logger.Trace("SendMessage: Next: {0}, Callback? {1}", packet, callback != null);
                    try
                    {
                        client.Client.Send(packet.ToBytes());
                        if (callback != null)
                        {
                            callback();
                        }
                        lock (sendQueue)
                        {
                            // Close may have cleared the queue while this send was running, so the
                            // dequeue is guarded.
                            if (sendQueue.Count > 0)
                            {
                                sendQueue.Dequeue();
                            }
                        }
                    }
                    catch (Exception ex) // 包括App关闭原因引起的异常
                    {
                        Logger.Error(ex, "SendMessage: Caught expected exception.");
                        // If the channel was still Running, Close clears the queue, cancels this
                        // worker and sets signal, so both loops end.
                        OnFaulted();
                    }
                }

                signal.WaitOne();
            }

            // 线程退出
            Logger.Trace("SendMessage: Thread is exiting...");
            lock (sendQueue)
            {
                // Drops anything enqueued after cancellation.
                sendQueue.Clear();
            }
        }

        /// <summary>
        /// Reads one frame per iteration: a 6-byte header, then a body of BodyLength bytes only
        /// when the type is General. Any other type, such as a heartbeat, is consumed as a header
        /// alone.
        /// </summary>
        private void ReceiveMessage(Object sender, DoWorkEventArgs args)
        {
            var worker = sender as BackgroundWorker;
            if (worker == null) { return; }

            Logger.Trace("ReceiveMessage: Receiving thread start...");

            while (!worker.CancellationPending)
            {
                Thread.Sleep(1);

                var sock = client.Client;
                if (sock == null)
                {
                    Logger.Warn("ReceiveMessage: The underlying socket is null.");
                    break;
                }

                // Because each complete read restarts the timeout timer, incoming heartbeats keep
                // the channel alive.
                var headerBytes = Receive(6);
                Logger.Trace("ReceiveMessage: headerData received: {0}", StringHelper.ByteArrayToHexString(headerBytes, " "));
                if (headerBytes == null) // Fail to receive
                {
                    // A failed read while the socket still reports connected is retried from a
                    // fresh header; otherwise the channel faults.
                    if (client.Client != null && client.Connected) { continue; }

                    OnFaulted();
                    break;
                }

                var header = PacketHeader.Parse(headerBytes);
                Logger.Trace("ReceiveMessage: Header type: {0}", header.Type);
                if (header.Type == PacketType.General)
                {
                    // With BodyLength 0, Receive returns null at once, and because the socket is
                    // still connected the loop continues without raising MessageReceived.
                    var data = Receive(header.BodyLength);
                    if (data == null) // Fail to receive
                    {
                        if (client.Client != null && client.Connected) { continue; }

                        OnFaulted();
                        break;
                    }

                    var packet = new GeneralPacket(header, data);
                    Logger.Trace("ReceiveMessage: Received: {0}", packet);

                    if (MessageReceived != null && packet.Body != null)
                    {
                        // Handlers run on this worker thread, so no further frames are read until
                        // they return.
                        MessageReceived(this, new MessageReceivedEventArgs(packet.Body, client.Client.RemoteEndPoint as IPEndPoint));
                    }
                }
            }

            Logger.Trace("ReceiveMessage: Receiving thread end...");
        }

        /// <summary>
        /// Loops until exactly length bytes are in the buffer and returns null on any error, on a
        /// closed socket, or when length is below 1.
        /// </summary>
        private byte[] Receive(int length)
        {
            if (length < 1) { return null; }

            // The buffer starts at no more than 8192 bytes and grows on demand. For length 20000
            // it starts at 8192, grows to 16384 when full, then to 20000.
            var data = new byte[Math.Min(length, ReceiveChunkSize)];
            var sock = client.Client;
            var amount = 0;

            while (amount < length)
            {
                if (sock == null)
                {
                    Logger.Warn("Receive({0}): socket is null.", amount);
                    return null;
                }

                if (amount == data.Length)
                {
                    // The long arithmetic keeps the doubling from overflowing int before Math.Min
                    // caps it at length.
                    Array.Resize(ref data, (int)Math.Min((long)length, (long)data.Length * 2));
                }

                try
                {
                    SocketError error;
                    var received = sock.Receive(data, amount, data.Length - amount, SocketFlags.None, out error);
                    // Added before the error check, so the logged amount includes any partial
                    // bytes.
                    amount += received;
                    if (error != SocketError.Success)
                    {
                        Logger.Trace("Receive({0}): error: {1}", amount, error);
                        return null;
                    }
                    // Zero bytes without an error: the remote side closed the connection. Closing
                    // the socket lets the caller see it as disconnected.
                    if (received == 0)
                    {
                        Logger.Trace("Receive({0}): the remote side closed the connection.", amount);
                        sock.Close();
                        return null;
                    }
                }
                catch (SocketException sex)
                {
                    // A SocketException while the socket still reports connected is logged, and
                    // the loop retries the read.
                    if (!sock.Connected)
                    {
                        Logger.Error(sex, String.Format("Receive({0}): socket was disconnected.", amount));
                        return null;
                    }
                    Logger.Trace("Receive({0}): socket.Available: {1}", amount, sock.Available);
                }

                Thread.Sleep(1);
            }

            // Reached only after a full read of length bytes; the null check covers a channel that
            // Close has already shut down.
            if (timeoutTimer != null) { timeoutTimer.Restart(); }

            return data;
        }

        private void OnTimeout(object send, ElapsedEventArgs args)
        {
            Logger.Error("OnTimeout: Timed out!");
            // During or after Close the state is no longer Running, so a late tick does nothing.
            if (state == State.Running)
            {
                OnFaulted();
            }
        }

        private void OnFaulted()
        {
            // Close is skipped unless the state is Running, but the state is still set to Faulted
            // and the event is still raised, so a second fault raises Faulted again.
            Close();

            Logger.Trace("OnFaulted: Channel was faulted.");
            state = State.Faulted;
            if (Faulted != null)
            {
                Faulted(this, EventArgs.Empty);
            }
        }

        internal void Close()
        {
            // Repeated calls return at once; the state changes to Closing first so that concurrent
            // callers also return.
            if (state != State.Running) { return; }

            state = State.Closing;

            lock (sendQueue)
            {
                sendQueue.Clear();
            }

            timeoutTimer.Stop();
            timeoutTimer.Close();
            timeoutTimer = null;

            heartbeatTimer.Stop();
            heartbeatTimer.Close();

            readWorker.CancelAsync();
            sendWorker.CancelAsync();
            // Without this Set, the send worker would stay blocked in WaitOne and never see
            // CancellationPending.
            signal.Set();

            try
            {
                // Exceptions from closing the client are swallowed, so the state still reaches
                // Closed.
                client.Close();
            }
            catch
            {
            }
            state = State.Closed;
        }
    }

    /// <summary>
    /// Carries a decoded message and the endpoint it came from to MessageReceived handlers; both
    /// values are set only in the constructor.
    /// </summary>
    class MessageReceivedEventArgs : EventArgs
    {
        internal MessageReceivedEventArgs(Message message, IPEndPoint remoteIP)
        {
            this.Message = message;
            this.RemoteIPEndPoint = remoteIP;
        }

        internal Message Message { get; private set; }

        internal IPEndPoint RemoteIPEndPoint { get; private set; }
    }
}
