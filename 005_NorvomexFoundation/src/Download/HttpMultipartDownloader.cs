/*
 * One file is downloaded as a run of HTTP byte-range requests, one part at a time on a background
 * worker. Finished parts are appended onto the final temp file by a second worker while later
 * parts are still downloading. BeginDownload drives the part loop and creates a fresh
 * HttpDownloader for each attempt. Its events update the shared HttpMultipartDownloadState and
 * queue finished parts under concatLock. The join worker sets the signal once the final temp file
 * reaches the full length, and the part loop sets it on failure or cancel. EndDownload blocks on
 * that signal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.HttpServer;
using Norvomex.Foundation.Interface;

namespace Norvomex.Foundation.Download
{
    internal class HttpMultipartDownloader : IDownloader
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This is the total number of attempts per part, counting the first one.
        /// </summary>
        private const int MaxRetry = 3;
        /// <summary>
        /// This is set by the part loop on error or cancel, or by the join worker on completion or
        /// join failure.
        /// </summary>
        private readonly ManualResetEvent signal = new ManualResetEvent(false);

        private BackgroundWorker worker;
        /// <summary>
        /// This holds the attempt currently in flight. It is read from other threads by
        /// CancelDownload and cleared when the part loop ends.
        /// </summary>
        private HttpDownloader downloader;
        private BackgroundWorker concatationWorker;
        /// <summary>
        /// Names of finished part files wait here in part order to be appended. Part 0 is never
        /// queued.
        /// </summary>
        private Queue<string> concatFileNames;
        private readonly object concatLock = new object();

        public IAsyncResult AsyncResult { get; set; }

        public event Action<HttpDownloadState> DownloadStarted;
        public event Action<HttpDownloadState, long> BytesDownloaded;
        public event Action<HttpDownloadState> DownloadStopping;
        public event Action<HttpDownloadState> DownloadFailed;
        public event Action<HttpDownloadState> DownloadTimedOut;

        public void BeginDownload(Uri uri, object obj)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");

            // A state of any other type is rejected with the same ArgumentNullException as a null
            // one.
            var state = obj as HttpMultipartDownloadState;

            if (state == null)
                throw new ArgumentNullException("obj");

            CoreFileInfo file = state.FileInfo;

            if (file.Status == CoreItemStatus.Canceled)
                return;

            // The reset keeps a signal left over from an earlier run from releasing EndDownload at
            // once.
            signal.Reset();

            worker = new BackgroundWorker();

            worker.DoWork += (sender, args) =>
            {
                // Each BeginDownload gets a new queue and a new join worker.
                InitializeConcatationWorker(state);

                if (DownloadStarted != null)
                    DownloadStarted(state);

                do
                {
                    Logger.Trace("BeginDownload: Part {0}", state.CurrentPartIndex);

                    int retryCount = 0;

                    // A part is tried until it is Transferred, the file is canceled, or three
                    // attempts have been made. For example, fail, fail, fail leaves the part in
                    // Error.
                    while (file.Status != CoreItemStatus.Canceled && state.CurrentPartStatus != CoreItemStatus.Transferred && retryCount < MaxRetry)
                    {
                        downloader = GetActualDownloader(state);

                        // Any file already at this part's name, such as one left by an earlier
                        // attempt, is removed so the attempt starts empty.
                        if (File.Exists(state.CurrentPartFile))
                            File.Delete(state.CurrentPartFile);

                        state.CurrentPartStatus = CoreItemStatus.Transferring;

                        downloader.BeginDownload(uri, state);
                        AsyncResult = downloader.AsyncResult;

                        Logger.Trace("BeginDownload: Try: {0}", retryCount);
                        retryCount++;

                        // This blocks until the attempt ends; a successful attempt has set
                        // Transferred through the DownloadStopping handler.
                        downloader.EndDownload(downloader.AsyncResult);

                        // Any other outcome, including a status still at Transferring, counts as
                        // Error so the while condition retries.
                        if (state.CurrentPartStatus != CoreItemStatus.Transferred)
                            state.CurrentPartStatus = CoreItemStatus.Error;
                    }

                    if (state.CurrentPartStatus == CoreItemStatus.Error)
                    {
                        if (DownloadFailed != null)
                            DownloadFailed(state);

                        break;
                    }

                    if (state.IsCurrentPartLastOne)
                        break;

                    // Advancing the index also repoints TempFile, and the next attempt's range
                    // moves on 64 MB.
                    state.CurrentPartIndex = state.CurrentPartIndex + 1;
                }
                while (file.Status != CoreItemStatus.Canceled);

                // Clearing the downloader makes a later CancelDownload do nothing.
                downloader = null;
                Logger.Trace("BeginDownload: Thread is finished...");

                // After a failure or a cancel the join worker never sees a full-length file, so the
                // signal is set here; otherwise EndDownload would wait forever.
                if (state.CurrentPartStatus == CoreItemStatus.Error || file.Status == CoreItemStatus.Canceled)
                    signal.Set();
            };

            worker.RunWorkerAsync();
        }

        private void InitializeConcatationWorker(HttpMultipartDownloadState state)
        {
            concatFileNames = new Queue<string>();
            concatationWorker = new BackgroundWorker();

            // A part that arrives while a run is finishing is not taken by that run, so the run is
            // started again here once the worker is no longer busy.
            concatationWorker.RunWorkerCompleted += (s, a) =>
            {
                lock (concatLock)
                {
                    if (a.Error == null && concatFileNames.Count > 0 && !concatationWorker.IsBusy)
                        concatationWorker.RunWorkerAsync();
                }
            };

            concatationWorker.DoWork += (s, a) =>
            {
                // Append mode puts each part after the bytes already in the file, which begin with
                // part 0's bytes.
                using (var outStream = File.Open(state.FinalTempFileName, FileMode.Append, FileAccess.Write))
                {
                    while (true)
                    {
                        // Peek, then Dequeue once the copy succeeds. A part that cannot be joined
                        // ends the join and reports the download as failed, since the parts after
                        // it would not be in order.
                        string fileName;
                        var joined = false;

                        lock (concatLock)
                        {
                            if (concatFileNames.Count == 0)
                                break;

                            fileName = concatFileNames.Peek();
                        }

                        try
                        {
                            Logger.Trace("ConcatationWorker: Concating: {0}", fileName);

                            using (var inStream = File.OpenRead(fileName))
                                StreamExtension.CopyTo(inStream, outStream);

                            Logger.Trace("ConcatationWorker: Concating: {0}", fileName);

                            lock (concatLock)
                                concatFileNames.Dequeue();

                            joined = true;

                            File.Delete(fileName);
                        }
                        catch (Exception e)
                        {
                            // When joined is true, only the delete failed; the bytes are already
                            // appended, so joining goes on.
                            if (joined)
                            {
                                Logger.Warn(e, "ConcatationWorker: Could not delete: {0}", fileName);
                                continue;
                            }

                            Logger.Error(e, "ConcatationWorker: Could not join: {0}", fileName);

                            // Clearing the queue stops RunWorkerCompleted from starting another
                            // run.
                            lock (concatLock)
                                concatFileNames.Clear();

                            if (DownloadFailed != null)
                                DownloadFailed(state);

                            signal.Set();
                            return;
                        }
                    }
                }

                var info = new FileInfo(state.FinalTempFileName);

                // This holds only when every part has been joined. For a 200 MB file that is after
                // part 3 is appended to the 192 MB already there.
                if (info.Length == state.FileInfo.Length)
                {
                    // TempFile is set back to the final temp file for DownloadStopping listeners,
                    // since it last named a part file.
                    state.TempFile = state.FinalTempFileName;

                    if (DownloadStopping != null)
                        DownloadStopping(state);

                    signal.Set();
                }
            };
        }

        private HttpDownloader GetActualDownloader(HttpMultipartDownloadState state)
        {
            var actualDownloader = new HttpDownloader { Range = GetDownloaderRange(state) };

            actualDownloader.BytesDownloaded +=
                (s, l) => { if (BytesDownloaded != null) BytesDownloaded(s, l); };

            actualDownloader.DownloadStopping += s =>
            {
                // The name is taken now, before the part loop advances the index.
                var fileName = string.Copy(state.CurrentPartFile);
                state.CurrentPartStatus = CoreItemStatus.Transferred;

                lock (concatLock)
                {
                    // Part 0 is not queued because it was written into the final file. The worker
                    // is still started so that a one-part file, say 10 MB, passes the length check
                    // and completes.
                    if (state.CurrentPartIndex != 0)
                        concatFileNames.Enqueue(fileName);

                    // The IsBusy check is made under the same lock as the restart in
                    // RunWorkerCompleted, so only one run is started.
                    if (!concatationWorker.IsBusy)
                        concatationWorker.RunWorkerAsync();
                }
            };

            actualDownloader.DownloadFailed += s => state.CurrentPartStatus = CoreItemStatus.Error;
            actualDownloader.DownloadTimedOut += s => state.CurrentPartStatus = CoreItemStatus.Error;

            return actualDownloader;
        }

        private HttpRange GetDownloaderRange(HttpMultipartDownloadState state)
        {
            if (state == null)
                return HttpRange.Empty;

            // The end is inclusive. For a 200 MB file, part 3 gives begin 201,326,592 and end
            // min(268,435,456, 209,715,200) - 1 = 209,715,199.
            long rangeStart = HttpMultipartDownloadState.PartSize * state.CurrentPartIndex;
            long rangeEnd = Math.Min(HttpMultipartDownloadState.PartSize * (state.CurrentPartIndex + 1), state.FileInfo.Length) - 1;

            return new HttpRange { Begin = rangeStart, End = rangeEnd };
        }

        /// <summary>
        /// The asyncResult argument is not used; the call waits for the shared signal.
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
        }

        public void CancelDownload(IAsyncResult asyncResult)
        {
            // A local copy is taken because the worker thread sets downloader to null. This
            // cancels only the part attempt running now, and does nothing when none is running.
            var current = downloader;

            if (current == null)
                return;

            current.CancelDownload(asyncResult);
        }
    }
}
