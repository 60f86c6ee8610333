/*
 * Downloads an HTTP resource asynchronously into the temp file of an HttpDownloadState.
 * BeginDownload sends the request, ranged if Range is set. The response callback opens the
 * destination writer, starts a background writer and issues the first read. Each read callback
 * collects bytes in the state's buffer and hands a full block, or the final partial one, to a
 * queue that the writer drains into the file. A ManualResetEvent releases EndDownload once writing
 * ends, a cancel happens with no writer running, or the response has nothing to read. A timer
 * restarted at each step cancels the download after 10 seconds without progress.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using NLog;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.HttpServer;
using Norvomex.Foundation.Interface;
using Norvomex.Foundation.IO;
using Norvomex.Foundation.Security;
using Timer = System.Timers.Timer;

#endregion

namespace Norvomex.Foundation.Download
{
    internal class HttpDownloader : IDownloader
    {
        #region Consts & Fields
        


        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Ten seconds in milliseconds, used as the inactivity timer's interval.
        /// </summary>
        private const double DefaultTimeout = 10 * 1000;
        #endregion
        #region Construction & Initialization


        /// <summary>
        /// When set, sent as a Range header. After a response with a known length, it is replaced
        /// by the range actually sent, and it takes precedence as the expected length.
        /// </summary>
        public HttpRange Range { get; set; }

        /// <summary>
        /// Counts only bytes already handed to the write queue. Bytes still in the read buffer are
        /// not included.
        /// </summary>
        public long BytesTransferred { get; private set; }

        public IAsyncResult AsyncResult { get; set; }

        public HttpDownloader()
        {
            InitializeTaskWorker();
            InitializeTimer();
        }

        #region Eventers
        public event Action<HttpDownloadState> DownloadStarted;
        public event Action<HttpDownloadState, long> BytesDownloaded;
        public event Action<HttpDownloadState> DownloadStopping;
        public event Action<HttpDownloadState> DownloadFailed;
        public event Action<HttpDownloadState> DownloadTimedOut;
        #endregion

        /// <summary>
        /// BeginDownload resets it, and EndDownload waits on it.
        /// </summary>
        private readonly ManualResetEvent signal = new ManualResetEvent(false);

        /// <summary>
        /// Number of bytes in state.Buffer that have been read but not yet queued. The next read
        /// writes at this offset.
        /// </summary>
        private int currentReadSize;

        /// <summary>
        /// Hands copied blocks from the read callbacks to the writer worker.
        /// </summary>
        private DataQueue currentDataQueue;

        private BackgroundWorker writeDataTask;
        /// <summary>
        /// The declaration order matters: CancelDownload ignores any value greater than Running, so
        /// Canceling and Canceled must come after it.
        /// </summary>
        enum State
        {
            Idle,
            Running,
            Canceling,
            Canceled
        }
        private State runningState;
        private HttpDownloadState state;
        private Timer timeoutTimer;

        /// <summary>
        /// Creates the timer only when absent. CloseTimer nulls it, so a later call builds a new
        /// one.
        /// </summary>
        private void InitializeTimer()
        {
            if (timeoutTimer == null)
            {
                timeoutTimer = new Timer(DefaultTimeout);
                timeoutTimer.Elapsed += (sender, args) => OnTimeout();
            }
        }

        /// <summary>
        /// The worker loops while fewer bytes have been queued than expected or data is still
        /// queued, polling every 10 ms when the queue is empty. A cancel closes the writer and sets
        /// the signal. A normal end flushes, closes, raises DownloadStopping and then sets the
        /// signal.
        /// </summary>
        private void InitializeTaskWorker()
        {
            currentDataQueue = new DataQueue(250);
            writeDataTask = new BackgroundWorker { WorkerSupportsCancellation = true };
            writeDataTask.DoWork += (sender, args) =>
            {
                BackgroundWorker worker = (BackgroundWorker)sender;

                while (BytesTransferred < GetExpectedContentLength(state) || currentDataQueue.Available)
                {
                    if (worker.CancellationPending)
                    {
                        state.DestinationWriter.Close();
                        signal.Set();
                        return;
                    }

                    byte[] buffer;
                    if (currentDataQueue.TryDequeue(out buffer))
                    {
                        try
                        {
                            state.DestinationWriter.Write(buffer, 0, buffer.Length);
                        }
                        catch (Exception e)
                        {
                            // A failed write, as on a full disk, cancels the download; the next pass
                            // then closes the writer and sets the signal.
                            Logger.Error(e, "WriteDataTask: Caught unexpected exception.");
                            CancelDownload(state);
                        }
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }

                state.DestinationWriter.Flush();
                state.DestinationWriter.Close();
                if (DownloadStopping != null)
                {
                    DownloadStopping(state);
                }
                signal.Set();
            };
        }
        #endregion


        #region Begin & End
        /// <summary>
        /// The object must be an HttpDownloadState. It becomes the current state that the worker
        /// and callbacks use.
        /// </summary>
        public void BeginDownload(Uri uri, object obj)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            if (!(obj is HttpDownloadState))
            {
                throw new ArgumentNullException("obj");
            }

            HttpDownloadState s = (HttpDownloadState)obj;
            state = s;

            // A canceled item starts nothing; the signal is set so that EndDownload returns.
            if (s.FileInfo.Status == CoreItemStatus.Canceled)
            {
                signal.Set();
                return;
            }

            signal.Reset();
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Proxy = null; //prevent accessing .../wpad.dat
            // A set Range is sent from Range.Begin to Range.End.
            if (!HttpRange.IsEmpty(Range))
            {
                HttpWebRequestExtension.AddRange(request, Range.Begin, Range.End);
            }

            s.Request = request;
            // Set before BeginGetResponse: the response may complete before it returns.
            runningState = State.Running;
            var result = request.BeginGetResponse(GetResponseAsyncCallback, s);
            InitializeTimer();
            // From here the timer measures the wait for the response.
            timeoutTimer.Restart();
            AsyncResult = result; 
        }

        /// <summary>
        /// Blocks until the signal is set, then discards the timer and closes the response if one
        /// was received. The timer is discarded even when the result carries no state.
        /// </summary>
        public void EndDownload(IAsyncResult asyncResult)
        {
            try
            {
                signal.WaitOne();
            }
            catch (Exception e)
            {
                Logger.Error(e, "EndDownload: Caught unexpected exception.");
            }

            CloseTimer();
            var state = asyncResult == null ? null : asyncResult.AsyncState as HttpDownloadState;
            if (state == null)
            {
                return;
            }

            if (state.Response != null)
            {
                state.Response.Close();
            } 
        }

        public void CancelDownload(IAsyncResult asyncResult)
        {
            var state = asyncResult.AsyncState as HttpDownloadState;
            if (state == null)
            {
                return;
            }

            CancelDownload(state);
        } 

        /// <summary>
        /// Acts only while Idle or Running, so repeated calls do nothing. It aborts the request,
        /// then lets the worker set the signal after closing the writer, or sets the signal itself
        /// when no worker is running.
        /// </summary>
        private void CancelDownload(HttpDownloadState s)
        {
            if (s == null || runningState > State.Running)
            {
                return;
            }

            runningState = State.Canceling;
            if (s.Request != null)
            {
                s.Request.Abort();
            }

            if (writeDataTask.IsBusy)
            {
                writeDataTask.CancelAsync();
            }
            else
            {
                signal.Set();
            }
            runningState = State.Canceled;
        }

        /// <summary>
        /// Runs on a timer thread and cancels through the current AsyncResult.
        /// </summary>
        private void OnTimeout()
        {
            Logger.Warn("GetResponseTimeoutCallback: Timed out!");
            if (DownloadTimedOut != null && state != null)
            {
                DownloadTimedOut(state);
            }

            CancelDownload(AsyncResult);
        }
        private void CloseTimer()
        {
            if (timeoutTimer != null)
            {
                timeoutTimer.Stop();
                timeoutTimer.Close();
                timeoutTimer = null;
            }
        }
        #endregion

        #region Callbacks
        private void GetResponseAsyncCallback(IAsyncResult result)
        {
            // Ignores completions from earlier requests whose result is no longer the current
            // AsyncResult; one that comes before BeginGetResponse has returned is the current one.
            if (AsyncResult != null && result != AsyncResult)
            {
                return;
            }

            var state = result.AsyncState as HttpDownloadState;
            if (state == null)
            {
                return;
            }

            // A paused or canceled item stops here before the response is read.
            if (state.FileInfo.Status == CoreItemStatus.Canceled || state.FileInfo.Status == CoreItemStatus.Paused)
            {
                CancelDownload(result);
                return;
            }

            try
            {
                HttpWebResponse response = (HttpWebResponse)state.Request.EndGetResponse(result);
                state.Response = response;
                state.SourceStream = response.GetResponseStream();
                state.FileInfo.ShareType = CoreShareType.Receive;

                if (DownloadStarted != null)
                {
                    DownloadStarted(state);
                }

                // A ContentLength of -1 (unknown) still proceeds. A zero length or a missing
                // stream writes nothing, reports the stop and releases EndDownload.
                if (state.Response.ContentLength != 0 &&
                    state.SourceStream != null)
                {
                    Stream destStream = ManageDestWriterStream(state);
                    state.DestinationWriter = new BinaryWriter(destStream);

                    // Per-response read state is cleared before the worker starts draining.
                    currentReadSize = 0;
                    currentDataQueue.Clear(); 
                    writeDataTask.RunWorkerAsync(state);
                    // Widens the range to what the server actually sends. For example, Begin 1000
                    // with ContentLength 500 gives End 1499. Without a length the range asked for
                    // stays.
                    if (!HttpRange.IsEmpty(Range) && state.Response.ContentLength > 0)
                    {
                        Range = new HttpRange
                        {
                            Begin = Range.Begin,
                            End = state.Response.ContentLength + Range.Begin - 1
                        };
                    } 

                    // The first read fills the buffer from offset zero.
                    this.state.SourceStream.BeginRead(this.state.Buffer, 0, HttpDownloadState.BlockSize, ReadStreamCallBack, this.state);
                    InitializeTimer();
                    timeoutTimer.Restart();
                }
                else
                {
                    if (DownloadStopping != null)
                    {
                        DownloadStopping(this.state);
                    }
                    signal.Set();
                }
            }
            catch (Exception ex)
            {
                // Any failure while opening the response or the file reports DownloadFailed and
                // cancels, which releases EndDownload.
                Logger.Error(ex, "GetResponseAsyncCallback: Caught unexpected exception.");
                if (DownloadFailed != null)
                {
                    DownloadFailed(this.state);
                }
                CancelDownload(this.state);
            }
        }

        /// <summary>
        /// Opens the temp file in append mode, so resumed data follows the bytes already there.
        /// Secured contexts wrap the file in SecureStream.
        /// </summary>
        private Stream ManageDestWriterStream(HttpDownloadState s)
        {
            if (s.FileInfo.Context.IsSecured)
            {
                return new SecureStream(File.Open(s.TempFile, FileMode.Append, FileAccess.Write), s.FileInfo.Context.SecurityInfo);
            }

            return new HugeFileStream(File.Open(s.TempFile, FileMode.Append, FileAccess.Write));
        }

        /// <summary>
        /// Leaves the method without any action if the state is missing. A paused or canceled item
        /// is canceled instead of being read further.
        /// </summary>
        private void ReadStreamCallBack(IAsyncResult result)
        {
            var state = result.AsyncState as HttpDownloadState;
            if (state == null)
            {
                return;
            }

            if (state.FileInfo.Status == CoreItemStatus.Canceled || state.FileInfo.Status == CoreItemStatus.Paused)
            {
                CancelDownload(result);
                return;
            }

            try
            {
                int bytesRead = state.SourceStream.EndRead(result);
                // A read of zero bytes before the expected length is reached is treated as an
                // error and cancels the download.
                if (bytesRead == 0)
                {
                    throw new IOException("The connection was closed before the whole body arrived.");
                }

                currentReadSize += bytesRead;

                // Queues when the buffer is full or the total reaches the expected length. For
                // example, with 100000 expected bytes, 65536 are queued as the first block, and
                // the remaining 34464 are queued once 65536 + 34464 equals 100000.
                if (currentReadSize == HttpDownloadState.BlockSize
                    || BytesTransferred + currentReadSize == GetExpectedContentLength(state))
                {
                    AddQueue(state);
                }

                // Once everything is queued the source is closed, and no further read is
                // scheduled.
                if (BytesTransferred == GetExpectedContentLength(state))
                {
                    state.SourceStream.Close();
                }

                if (BytesTransferred < GetExpectedContentLength(state))
                {
                    // The next read runs on the thread pool and fills the rest of the buffer after
                    // currentReadSize. It is skipped once the downloader is no longer Running.
                    ThreadPool.QueueUserWorkItem(status =>
                    {
                        if (runningState != State.Running)
                        {
                            return;
                        }
                        var s = status as HttpDownloadState;
                        s.SourceStream.BeginRead(s.Buffer,
                            currentReadSize,
                            HttpDownloadState.BlockSize - currentReadSize,
                            ReadStreamCallBack,
                            s);
                        InitializeTimer();
                        timeoutTimer.Restart();
                    }, state);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "ReadStreamCallBack: Caught unexpected exception.");
                CancelDownload(state);
            }
        }

        /// <summary>
        /// Copies the pending bytes so the read buffer can be reused. It retries every 10 ms while
        /// Enqueue returns false.
        /// </summary>
        private void AddQueue(HttpDownloadState s)
        {
            var data = new byte[currentReadSize];
            Array.Copy(s.Buffer, data, currentReadSize);
            while (!currentDataQueue.Enqueue(data))
            {
                // After a cancel the writer no longer drains the queue.
                if (runningState != State.Running)
                {
                    return;
                }
                Thread.Sleep(10);
            }

            // Progress is counted and reported only after the block is queued, and then the buffer
            // offset returns to zero.
            BytesTransferred += currentReadSize;
            if (BytesDownloaded != null)
            {
                BytesDownloaded(s, currentReadSize);
            }
            currentReadSize = 0;
        }

        /// <summary>
        /// Returns 0 when no response exists yet. Otherwise it uses the response length, or the
        /// item's stated length when the length is -1, and a set Range overrides both. For example,
        /// after the range is widened to 1000 through 1499, the expected length is whatever that
        /// range's Length gives.
        /// </summary>
        private long GetExpectedContentLength(HttpDownloadState s)
        {
            if (s == null || s.Response == null)
            {
                return 0;
            }

            // Without a Content-Length header (-1), the length the peer gave for the file is
            // expected.
            long expectedLength = s.Response.ContentLength < 0 ? s.FileInfo.Length : s.Response.ContentLength;
            if (!HttpRange.IsEmpty(Range))
            {
                expectedLength = Range.Length;
            }

            return expectedLength;
        }
        #endregion
    }
}
