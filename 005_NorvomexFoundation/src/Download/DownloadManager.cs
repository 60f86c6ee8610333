using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using Norvomex.Foundation.Channels.UnsecureProtocol;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.HttpServer;
using Norvomex.Foundation.Interface;
using Norvomex.Foundation.Metrics;
using Norvomex.Foundation.Servlets;

namespace Norvomex.Foundation.Download
{
    /// <summary>
    /// Receives the files and folders a peer offers: one at a time on a single worker, in the order
    /// they were announced, each pulled from the peer's /download servlet into a ".download" temp
    /// file and renamed when complete. Files larger than one part go through the multipart
    /// downloader.
    /// </summary>
    internal class DownloadManager
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly object syncRoot = new object();
        private readonly Queue<CoreItemInfo> queue = new Queue<CoreItemInfo>();
        private readonly BackgroundWorker worker;
        private IDownloader current;

        internal DownloadManager()
        {
            worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            worker.DoWork += (sender, args) =>
            {
                Logger.Trace("Download thread: started...");
                while (!worker.CancellationPending)
                {
                    CoreItemInfo item;
                    lock (syncRoot)
                    {
                        if (queue.Count == 0)
                        {
                            break;
                        }

                        item = queue.Dequeue();
                    }

                    try
                    {
                        var directory = item as CoreDirectoryInfo;
                        if (directory != null)
                        {
                            DownloadDirectory(directory);
                        }
                        else
                        {
                            DownloadFile((CoreFileInfo)item);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, "Download thread: Caught unexpected exception.");
                    }
                }

                Logger.Trace("Download thread: finished.");
            };
            worker.RunWorkerCompleted += (sender, args) =>
            {
                // An item queued while the worker was on its way out starts it again.
                lock (syncRoot)
                {
                    if (queue.Count > 0 && !worker.CancellationPending)
                    {
                        worker.RunWorkerAsync();
                    }
                }
            };
        }

        /// <summary>
        /// Queues a file, or a folder with all of its files, and starts the worker if it is idle.
        /// </summary>
        internal void DownloadAsync(CoreItemInfo item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            lock (syncRoot)
            {
                if (item.Status == CoreItemStatus.None)
                {
                    item.Status = CoreItemStatus.Pending;
                }

                queue.Enqueue(item);
                if (!worker.IsBusy)
                {
                    worker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Stops the download in progress and cancels the items that have not started.
        /// </summary>
        internal void Shutdown()
        {
            lock (syncRoot)
            {
                worker.CancelAsync();
                foreach (var item in queue.Where(i => !i.IsTransferred))
                {
                    item.Status = CoreItemStatus.Canceled;
                }

                queue.Clear();
                if (current != null && current.AsyncResult != null)
                {
                    current.CancelDownload(current.AsyncResult);
                }
            }
        }

        private void DownloadDirectory(CoreDirectoryInfo directory)
        {
            if (directory.Status == CoreItemStatus.Canceled)
            {
                return;
            }

            if (directory.TransferBegan != null)
            {
                directory.TransferBegan();
            }

            directory.TransferBeginTime = DateTime.Now;
            directory.Status = CoreItemStatus.Transferring;
            directory.InitTransferTimer();
            foreach (var file in Flatten(directory))
            {
                if (worker.CancellationPending)
                {
                    break;
                }

                DownloadFile(file);
            }

            directory.TransferEndTime = DateTime.Now;
            directory.CloseTransferTimer();
            MetricsHandler.SendMetrics("ReceiveFileToken", null, directory);
            if (directory.TransferEnded != null)
            {
                directory.TransferEnded();
            }
        }

        /// <summary>
        /// Creates every folder of the tree and lists its files; a folder with nothing in it is
        /// complete once it exists.
        /// </summary>
        private static IEnumerable<CoreFileInfo> Flatten(CoreDirectoryInfo directory)
        {
            Directory.CreateDirectory(directory.FullName);
            var files = new List<CoreFileInfo>();
            foreach (var child in directory.Children)
            {
                var folder = child as CoreDirectoryInfo;
                if (folder != null)
                {
                    files.AddRange(Flatten(folder));
                }
                else
                {
                    files.Add((CoreFileInfo)child);
                }
            }

            if (directory.Children.Count == 0 && directory.Status != CoreItemStatus.Canceled)
            {
                directory.Status = CoreItemStatus.Transferred;
            }

            return files;
        }

        private void DownloadFile(CoreFileInfo file)
        {
            if (file.Status == CoreItemStatus.Canceled || file.Status == CoreItemStatus.Paused)
            {
                return;
            }

            if (file.IsDownloaded)
            {
                Logger.Trace("DownloadFile: Skip file {0} as it's already transferred.", file.FullName);
                if (file.Parent == null)
                {
                    var content = new SkipMessageContent
                    {
                        ID = file.ID,
                        IsCollection = false,
                        Path = file.RemoteLocalPath,
                        ContentType = file.FileType.ToString().ToLowerInvariant()
                    };
                    file.Context.CommandChannel.SendAsync(new SkipMessage(file.Context.TargetDevice, content));
                }

                return;
            }

            if (file.Parent == null && file.TransferBegan != null)
            {
                file.TransferBegan();
            }

            Directory.CreateDirectory(Path.GetDirectoryName(file.FullName));
            HttpDownloadState state;
            IDownloader downloader;
            if (file.Length > HttpMultipartDownloadState.PartSize)
            {
                state = new HttpMultipartDownloadState(file);
                downloader = new HttpMultipartDownloader();
            }
            else
            {
                state = new HttpDownloadState(file);
                var single = new HttpDownloader();
                if (File.Exists(state.TempFile))
                {
                    // Resumes after the bytes already in the temp file.
                    single.Range = new HttpRange { Begin = file.BytesTransferred, End = file.Length - 1 };
                }

                downloader = single;
            }

            downloader.DownloadStarted += s =>
            {
                s.FileInfo.TransferBeginTime = DateTime.Now;
                s.FileInfo.Status = CoreItemStatus.Transferring;
                if (s.FileInfo.Parent == null)
                {
                    s.FileInfo.InitTransferTimer();
                }
            };
            downloader.BytesDownloaded += (s, l) => { s.FileInfo.BytesTransferred += l; };
            downloader.DownloadStopping += s =>
            {
                if (Rename(file, s))
                {
                    file.FileInfo.LastWriteTimeUtc = DateTime.SpecifyKind(file.LastWriteTime, DateTimeKind.Utc);
                    file.BytesTransferred = file.Length;
                    file.Status = CoreItemStatus.Transferred;
                }
            };
            downloader.DownloadFailed += s => { s.FileInfo.Status = CoreItemStatus.Error; };
            downloader.DownloadTimedOut += s => { s.FileInfo.Status = CoreItemStatus.Error; };

            var uri = GetFileInfoUri(file);
            Logger.Trace("DownloadFile: Uri: {0}", uri);
            lock (syncRoot)
            {
                current = downloader;
            }

            downloader.BeginDownload(uri, state);
            downloader.EndDownload(downloader.AsyncResult);
            lock (syncRoot)
            {
                current = null;
            }

            file.TransferEndTime = DateTime.Now;
            file.CloseTransferTimer();
            if (file.Status != CoreItemStatus.Transferred && file.Status != CoreItemStatus.Canceled && file.Status != CoreItemStatus.Paused)
            {
                Logger.Warn("DownloadFile: Failed to download {0}: {1}", file, file.Status);
                file.Status = CoreItemStatus.Error;
                file.Error = ErrorType.DownloadError;
                var content = new ErrorMessageContent { ID = (file.Root ?? (CoreItemInfo)file).ID, ShareType = file.ShareType, ErrorType = ErrorType.DownloadError };
                file.Context.CommandChannel.SendAsync(new ErrorMessage(file.Context.TargetDevice, content));
                Messenger.Default.Send(new Helper.Tuple<CoreItemInfo, ErrorType>(file, ErrorType.DownloadError), "ErrorToken");
            }

            if (file.Parent == null)
            {
                MetricsHandler.SendMetrics("ReceiveFileToken", null, file);
                if (file.TransferEnded != null)
                {
                    file.TransferEnded();
                }
            }
        }

        /// <summary>
        /// Moves the temp file to the item's name, or to "name (n).ext" when that name is taken, and
        /// updates the item to match.
        /// </summary>
        private static bool Rename(CoreFileInfo file, HttpDownloadState state)
        {
            string target = state.LocalFile.FullName;
            if (!File.Exists(state.TempFile))
            {
                // An empty file has no body, so nothing wrote a temp file for it.
                File.WriteAllBytes(state.TempFile, new byte[0]);
            }

            if (File.Exists(target))
            {
                target = FileNamingHelper.GetNewName(target);
            }

            try
            {
                File.Move(state.TempFile, target);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Rename: Caught unexpected exception.");
                return false;
            }

            file.FullName = target;
            file.Name = Path.GetFileName(target);
            return true;
        }

        /// <summary>
        /// The peer's /download address: recordid names the announced item, metadataid the file
        /// (a folder's file by the sender's path, which is its ID here).
        /// </summary>
        private static Uri GetFileInfoUri(CoreFileInfo file)
        {
            CoreDevice target = file.Context.TargetDevice;
            CoreItemInfo record = (CoreItemInfo)file.Root ?? file;
            string metadataID = file.Root != null ? file.ID : (file.SpecialFileID ?? file.ID);

            return new Uri(string.Format("http://{0}:{1}/download?metadatatype={2}&metadataid={3}&filetype=raw&recordid={4}",
                target.CurrentEndPoint.EndPoint.Address,
                string.IsNullOrEmpty(target.DownloadPort) ? HttpServerStarter.Port.ToString() : target.DownloadPort,
                file.FileType.ToString().ToLowerInvariant(),
                Uri.EscapeDataString(metadataID),
                Uri.EscapeDataString(record.ID)));
        }
    }
}
