/*
 * Buffers telemetry events in memory and delivers them to ServiceUri as octet-stream POSTs of
 * serialized PacketBase batches. Add only enqueues. A background worker started in the constructor
 * first retries .bla files on disk and earlier failed messages; then, when the network is up and
 * more than five events wait, it drains the queue into one Message. Anything whose post fails
 * moves to saveQueue, which TrySendStorage retries and SaveToDisk writes out as a .bla file.
 * BeylaDataCollection.Terminate calls SendAll and then SaveToDisk. The static Send* helpers bypass
 * the queues and post a one-event packet at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Norvomex.Foundation.Beyla.Protocol;
using Newtonsoft.Json;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Helper;
namespace Norvomex.Foundation.Beyla
{
    public class EventPool
    {
        private static readonly EventPool instance;
        /// <summary>
        /// Runs SendWorker_DoWork for the life of the pool; SaveToDisk only sets its cancel flag.
        /// </summary>
        private readonly BackgroundWorker sendWorker;
        private readonly BackgroundWorker saveWorker;
        /// <summary>
        /// Events waiting to be posted. It is shared by callers of Add and by the send worker, and
        /// each use locks on the queue itself.
        /// </summary>
        private Queue<Event> eventQueue = new Queue<Event>();
        /// <summary>
        /// Messages whose post failed, oldest first; TrySendStorage resends them and SaveToDisk
        /// moves them into a file.
        /// </summary>
        private Queue<Message> saveQueue = new Queue<Message>();
        /// <summary>
        /// Starts false and changes only through the connectivity event, so nothing is posted until
        /// that event reports a connection.
        /// </summary>
        private bool isConnectedNetWork = false;
        /// <summary>
        /// Idle pauses in milliseconds between checks of an empty queue: 5, 10, 15 and 30 s, then
        /// 60 s from then on.
        /// </summary>
        private static readonly int[] SendIntervals = { 5 * 1000, 10 * 1000, 15 * 1000, 30 * 1000, 60 * 1000 };
        /// <summary>
        /// Where batches are posted: the NORVOMEX_BEYLA_URI environment variable. Unset, every post
        /// fails and the data stays in the .bla files.
        /// </summary>
        private static readonly Uri ServiceUri = GetServiceUri();
        public static EventPool Instance
        {
            get
            {
                return instance;
            }
        }

        static EventPool()
        {
            instance = new EventPool();
        }

        private EventPool()
        {
            // The storage folder must exist before TrySendStorage lists it and SaveToDisk writes
            // to it.
            if (!Directory.Exists(ConfigurationManager.BeylaLocation))
            {
                Directory.CreateDirectory(ConfigurationManager.BeylaLocation);
            }

            NetworkConnectivityStatusIndicator.InternetAvailabilityChanged += NetworkConnectivityStatusIndicator_InternetAvailabilityChanged;


            #region 启动发送协程

            this.sendWorker = new BackgroundWorker();
            this.sendWorker.WorkerSupportsCancellation = true;
            this.sendWorker.DoWork += new DoWorkEventHandler(this.SendWorker_DoWork);
            // The sender starts as soon as anything first touches Instance.
            this.sendWorker.RunWorkerAsync();

            this.saveWorker = new BackgroundWorker();
            this.saveWorker.WorkerSupportsCancellation = true;
            this.saveWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.SaveWorker_DoWork);
            #endregion
        }

        void NetworkConnectivityStatusIndicator_InternetAvailabilityChanged(bool obj)
        {
            isConnectedNetWork = obj;
        }

        private void SaveWorker_DoWork(object sender, DoWorkEventArgs e)
        {
        }

        /// <summary>
        /// Polls until cancelled. While events wait, it wakes every 5 s, and an exception in one
        /// round is reported before the loop carries on. When the queue is empty, it sleeps for the
        /// next SendIntervals step.
        /// </summary>
        private void SendWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            if (null == worker)
            {
                return;
            }

            int sendInterval = 0;
            while (!worker.CancellationPending)
            {
                //1.若网络未连接，则会等待直到网络连接上;若网络一直没连接上则一直在这里等待。
                while (eventQueue.Count > 0)
                {
                    try
                    {
                        // While offline, a round does nothing but sleep, so events pile up until a
                        // connection is reported.
                        if (isConnectedNetWork)
                        {
                            // Older data goes out first: .bla files and failed messages are
                            // retried before the new batch is built.
                            TrySendStorage();

                            // Six or more events make a batch. With five or fewer the worker just
                            // waits, and such events leave only through SendAll or SaveToDisk.
                            if (eventQueue.Count > 5)
                            {
                                var tempMsg = new Message(CoreLocalDevice.Instance);
                                lock (eventQueue)
                                {
                                    // Every event queued at this moment goes into one Message; Add
                                    // blocks until the drain ends.
                                    int eventSlice = eventQueue.Count;
                                    for (int i = 0; i < eventSlice; i++)
                                    {
                                        var tempEvent = eventQueue.Dequeue();
                                        tempMsg.EventArr.Add(tempEvent);
                                    }
                                }

                                var isOk = Send(tempMsg);
                                // A failed batch is kept so that TrySendStorage can retry it in a
                                // later round.
                                if (!isOk)
                                {
                                    lock (this.saveQueue)
                                    {
                                        this.saveQueue.Enqueue(tempMsg);
                                    }
                                }
                            }
                        }
                        Thread.Sleep(5 * 1000);
                    }
                    catch (Exception ex)
                    {
                        PostBeylaError("Error_SendWorker_DoWork", ex);
                    }
                }

                //2.若队列为空则不再轮询,然后根据时间再次自动启动
                Thread.Sleep(SendIntervals[sendInterval]);
                // The index only grows and stops at the last entry, and nothing resets it, so
                // after a few empty rounds every pause is 60 s.
                sendInterval++;
                sendInterval = sendInterval >= SendIntervals.Length ? (SendIntervals.Length - 1) : sendInterval;
            }
        }

        /// <summary>
        /// Wraps one message in its own packet and reports whether the post got HTTP 200.
        /// </summary>
        private bool Send(Protocol.Message msg)
        {
            var pakt = new PacketBase();
            pakt.Messages.Add(msg);
            var data = pakt.ToBytes();
            return PostRequest(ServiceUri, data);
        }

        /// <summary>
        /// Only queues the event; it leaves through the send worker, through SendAll, or in the
        /// file SaveToDisk writes.
        /// </summary>
        public void Add(Event eVar)
        {
            // Callers and the send worker use the queues from different threads, so each use
            // takes the queue's lock.
            lock (this.eventQueue)
            {
                this.eventQueue.Enqueue(eVar);
            }
        }

        /// <summary>
        /// Posts every queued event at once as one message, without the more-than-five rule, but
        /// only when the connection flag is set. While offline it leaves the queue for SaveToDisk.
        /// </summary>
        public void SendAll()
        {
            if (isConnectedNetWork)
            {
                try
                {
                    if (this.eventQueue.Count < 1)
                    {
                        return;
                    }

                    PacketBase pakt = new PacketBase();

                    var msg = new Message(CoreLocalDevice.Instance);
                    lock (this.eventQueue)
                    {
                        int eventSlice = this.eventQueue.Count;
                        for (int i = 0; i < eventSlice; i++)
                        {
                            var tempEvent = this.eventQueue.Dequeue();
                            msg.EventArr.Add(tempEvent);
                        }
                    }
                    pakt.Messages.Add(msg);

                    var data = pakt.ToBytes();
                    // On failure the message joins saveQueue, so a following SaveToDisk still
                    // writes it to the file.
                    if (!PostRequest(ServiceUri, data))
                    {
                        lock (this.saveQueue)
                        {
                            this.saveQueue.Enqueue(msg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    PostBeylaError("Error_SendAll", ex);
                }
            }
        }

        /// <summary>
        /// Retries stored data. Each .bla file is posted as it stands and deleted on success, then
        /// each message in saveQueue is posted in its own packet. Errors are reported, not thrown.
        /// </summary>
        public void TrySendStorage()
        {
            try
            {
                var filesPath = Directory.GetFiles(ConfigurationManager.BeylaLocation, "*.bla");
                foreach (var f in filesPath)
                {
                    // A .bla file already holds a serialized packet, so its bytes are posted
                    // unchanged; a file whose post fails stays for the next try.
                    var data = File.ReadAllBytes(f);
                    if (PostRequest(ServiceUri, data))
                    {
                        try
                        {
                            File.Delete(f);
                        }
                        catch (Exception ex)
                        {
                            PostBeylaError("Error_TrySendStorage_Delete", ex);
                        }
                    }
                }

                // Bounded by the count taken at the start, so messages added meanwhile wait for
                // the next call.
                int eventSlice = this.saveQueue.Count;
                for (int i = 0; i < eventSlice; i++)
                {
                    Message tempEvent;
                    lock (this.saveQueue)
                    {
                        if (this.saveQueue.Count == 0)
                        {
                            break;
                        }
                        // Peek rather than Dequeue: the message leaves the queue only after a
                        // successful post. A failure keeps it at the head, so the next pass of the
                        // loop retries the same message.
                        tempEvent = this.saveQueue.Peek();
                    }
                    var pakt = new PacketBase();
                    pakt.Messages.Add(tempEvent);
                    if (PostRequest(ServiceUri, pakt.ToBytes()))
                    {
                        lock (this.saveQueue)
                        {
                            if (this.saveQueue.Count > 0)
                            {
                                this.saveQueue.Dequeue();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PostBeylaError("Error_TrySendStorage", ex);
            }
        }


        /// <summary>
        /// Shutdown step. It stops the workers and folds all queued events into one message. It
        /// then writes that message, together with every failed message, as one packet to a .bla
        /// file.
        /// </summary>
        public void SaveToDisk()
        {
            // CancelAsync only sets a flag; the send worker stops at its next loop check, which
            // may come after its current sleep.
            this.sendWorker.CancelAsync();
            this.saveWorker.CancelAsync();

            lock (this.eventQueue)
            {
                int eventSlice = this.eventQueue.Count;
                if (eventSlice > 0)
                {
                    var msg = new Message(CoreLocalDevice.Instance);
                    for (int i = 0; i < eventSlice; i++)
                    {
                        var tempEvent = this.eventQueue.Dequeue();
                        msg.EventArr.Add(tempEvent);
                    }
                    lock (this.saveQueue)
                    {
                        this.saveQueue.Enqueue(msg);
                    }
                }
            }

            // With nothing queued and nothing failed, no file is created.
            if (this.saveQueue.Count > 0)
            {
                var pakt = new PacketBase();
                lock (this.saveQueue)
                {
                    int messageSlice = this.saveQueue.Count;
                    for (int i = 0; i < messageSlice; i++)
                    {
                        pakt.Messages.Add(this.saveQueue.Dequeue());
                    }
                }

                try
                {
                    // Named by local time to the millisecond; File.Create overwrites a file of the
                    // same name, and TrySendStorage picks the file up on a later run.
                    var fileName = string.Format("{0:yyMMddHHmmssfff}.bla", DateTime.Now);
                    using (FileStream fs = System.IO.File.Create(Path.Combine(ConfigurationManager.BeylaLocation, fileName)))
                    {
                        var b = pakt.ToBytes();
                        fs.Write(b, 0, b.Length);
                        fs.Close();
                        fs.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    PostBeylaError("Error_SaveToDisk", ex);
                }
            }
        }

        /// <summary>
        /// Returns true only when the server answers 200 OK. Each of the following gives false: a
        /// null address or payload, a timeout, a non-success status (which GetResponse raises as a
        /// WebException) or any other exception.
        /// </summary>
        private static bool PostRequest(Uri url, byte[] data)
        {
            bool isSuccess = false;
            try
            {

                if (null != url && null != data)
                {
                    //创建和初始化HttpWebRequest对象
                    HttpWebRequest hwRequest = (HttpWebRequest)WebRequest.Create(url);

                    //设置要发送的数据的长度属性，这里要注意，数据长度应该是编码后的
                    hwRequest.ContentLength = data.Length;
                    //设置请求方式，一般情况下是 GET 或 POST 方法
                    hwRequest.Method = "POST";

                    hwRequest.ContentType = "application/octet-stream";
                    // Applies to both GetRequestStream and GetResponse.
                    hwRequest.Timeout = 30 * 1000;

                    //获取要发送数据的对象
                    using (Stream reqStream = hwRequest.GetRequestStream())
                    {
                        //发送数据，就把数据写到打开的流中就行了
                        reqStream.Write(data, 0, data.Length);
                    }

                    //获取请求的响应
                    using (HttpWebResponse hwResponse = (HttpWebResponse)hwRequest.GetResponse())
                    {
                        isSuccess = hwResponse.StatusCode == HttpStatusCode.OK;
                    }
                }
            }
            catch (Exception ex)
            {
                PostBeylaError("Error_PostRequest", ex);
            }

            return isSuccess;
        }

        /// <summary>
        /// Posts one "single_beyla" event straight away, outside the queue; a failed post is not
        /// stored for retry.
        /// </summary>
        public static bool SendSingleData()
        {
            bool isSuccess = false;
            try
            {
                var data = CreateEventPacket("single_beyla").ToBytes();
                isSuccess = PostRequest(ServiceUri, data);
            }
            catch (Exception ex)
            {
                PostBeylaError("Error_SendSingleData", ex);
            }
            return isSuccess;
        }

        /// <summary>
        /// Same as SendSingleData, with the event name "UninstallApp".
        /// </summary>
        public static bool SendUninstallAppData()
        {
            bool isSuccess = false;
            try
            {
                var data = CreateEventPacket("UninstallApp").ToBytes();
                isSuccess = PostRequest(ServiceUri, data);
            }
            catch (Exception ex)
            {
                PostBeylaError("Error_SendUninstallAppData", ex);
            }
            return isSuccess;
        }


        /// <summary>
        /// Same as SendSingleData, with the event name "InstallApp".
        /// </summary>
        public static bool SendInstallAppData()
        {
            bool isSuccess = false;
            try
            {
                var data = CreateEventPacket("InstallApp").ToBytes();
                isSuccess = PostRequest(ServiceUri, data);
            }
            catch (Exception ex)
            {
                PostBeylaError("Error_SendInstallAppData", ex);
            }
            return isSuccess;
        }

        /// <summary>
        /// Builds a packet of one message holding one event of type 0. The event has an empty
        /// label, value and parameter list and is stamped with the current time.
        /// </summary>
        public static PacketBase CreateEventPacket(string EventName)
        {
            PacketBase packetBase = new PacketBase();
            var message = new Message(CoreLocalDevice.Instance);
            var evt = new Protocol.Event();

            evt.Create_date = DateTime.Now.ToUnixTimeIntervalMS();
            evt.Type = 0;
            evt.Name = EventName;
            evt.Label = string.Empty;
            evt.Value = string.Empty;
            evt.EventVars = new List<EventParam>();
            // Takes a number from the same counter as tracked events, so immediate and queued
            // events share one serial sequence.
            evt.SerialNumber = string.Format("{0:yyyyMMddHHmmss}{1:0000000}", Foundation.Core.ConfigurationManager.CurrentConfiguration.InstalledTime.ToUniversalTime(), BeylaDataCollection.Instance.EventSerialNumber());

            message.EventArr.Add(evt);
            packetBase.Messages.Add(message);
            return packetBase;
        }


        private static Uri GetServiceUri()
        {
            Uri uri;
            // A relative or malformed value also yields null, and TryCreate returns false for null
            // input.
            return Uri.TryCreate(Environment.GetEnvironmentVariable("NORVOMEX_BEYLA_URI"), UriKind.Absolute, out uri) ? uri : null;
        }

        private static void PostBeylaError(string srcError, System.Exception ex)
        {
        }
    }
}
