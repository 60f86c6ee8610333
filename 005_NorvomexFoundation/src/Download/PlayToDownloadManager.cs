/*
 * Play-to items are downloaded over HTTP from the target device one at a time, taken from a queue
 * by a background worker. PlayToDownloadAsync merges newly added items into the front of the task
 * list under lock l and starts the worker if it is idle. The worker repeatedly takes the first
 * item whose status is unset, Pending or Paused, downloads it, and stops when no such item is
 * left. Item status is the shared state that decides which listed items get picked: the worker,
 * the priority check and Shutdown all read and write it. Shutdown cancels the current item, waits
 * for the worker if it is busy, then cancels the waiting items and empties the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using Norvomex.Foundation.Channels.UnsecureProtocol;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.HttpServer;

namespace Norvomex.Foundation.Download
{
    internal class PlayToDownloadManager
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// DoWork sets this when it ends, and Shutdown waits on it.
        /// </summary>
        private readonly AutoResetEvent workerSignal = new AutoResetEvent(false);
        private readonly BackgroundWorker worker;
        /// <summary>
        /// The worker removes nothing from this list. Finished items stay until MergePlayToAddList
        /// removes them or Shutdown clears the list.
        /// </summary>
        private readonly LinkedList<CoreItemInfo> playtoTaskList;
        /// <summary>
        /// The count includes finished items as well as waiting ones.
        /// </summary>
        internal int ItemCount { get { return playtoTaskList.Count; } }
        /// <summary>
        /// This is the item being downloaded, or null between items. Shutdown and the priority
        /// check read it from other threads.
        /// </summary>
        private CoreItemInfo current;
        private const int MaxRetry = 3;

        internal PlayToDownloadManager()
        {
            playtoTaskList = new LinkedList<CoreItemInfo>();
            worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            worker.DoWork += (sender, args) =>
            {
                workerSignal.Reset();
                Logger.Trace("PlayToDownload thread: started...");

                while (!worker.CancellationPending)
                {
                    var tuple = GetNext();

                    if (tuple == null)
                        break;

                    var item = tuple.Item1;

                    if (item == null)
                        break;

                    Logger.Trace("PlayToDownload thread: Next: {0}", item.FullName);
                    current = item;

                    // GetNext picks only unset, Pending or Paused items, so this skips an item
                    // whose status another thread changed after it was picked.
                    if (item.Status == CoreItemStatus.Transferred || item.Status == CoreItemStatus.Canceled || item.Status == CoreItemStatus.Error)
                    {
                        Logger.Trace("PlayToDownload thread: Marked as {0} and now moves to the next.", item.Status);
                        continue;
                    }
                    if (item.TransferBegan != null)
                        item.TransferBegan();
                    try
                    {
                        // A non-file item ends the whole loop rather than being skipped.
                        var file = item as CoreFileInfo;

                        if (file == null)
                        {
                            Logger.Error("Got an NullReference item from list!");
                            break;
                        }

                        DownloadImageFile(file);
                    }
                    catch (Exception e)
                    {
                        // An exception from one download is logged, so TransferEnded still fires
                        // and the loop goes on.
                        Logger.Error(e);
                    }
                    if (item.TransferEnded != null)
                        item.TransferEnded();
                    Logger.Trace("PlayToDownload thread: Finished: {0}", item.Status);
                    current = null;
                    Logger.Trace("PlayToDownload thread: Count: {0}", ItemCount);

                    // Because finished items are not removed, this is 0 only after Shutdown has
                    // cleared the list.
                    if (ItemCount == 0)
                    {
                        Logger.Trace("PlayToDownload thread: No pending item.");
                        break;
                    }
                }

                // Recording the cancel keeps RunWorkerCompleted from starting the worker again.
                args.Cancel = worker.CancellationPending;
                workerSignal.Set();
                Logger.Trace("PlayToDownload thread: Download is completed.");
            };
            worker.RunWorkerCompleted += (sender, args) =>
            {
                // Items added while the loop was exiting would otherwise wait for the next add.
                lock (l)
                {
                    if (!args.Cancelled && !worker.IsBusy && GetNext() != null)
                        worker.RunWorkerAsync();
                }
            };
        }

        internal void PlayToDownloadAsync(LinkedList<CoreItemInfo> playtoList)
        {
            MergePlayToAddList(playtoList);
            
            // The list head passed here is the first newly queued item when the merge queued any,
            // or otherwise the earlier head.
            if (playtoTaskList.Count > 0)
                PlayToDownloadAsync(playtoTaskList.First.Value);            
        }

        internal void Shutdown()
        {
            Logger.Trace("Clear: Removing all items.");
            if (current != null)
            {
                Cancel(current);
            }

            // Waiting for the worker before touching the list means no download starts on an item
            // after Shutdown cancels it.
            if (worker.IsBusy)
            {
                worker.CancelAsync();
                workerSignal.WaitOne();
            }

            lock (l)
            {
                // Only waiting items are marked Canceled; items already in another status keep it.
                foreach (var item in playtoTaskList.Where(i => i.Status == CoreItemStatus.Pending || i.Status == CoreItemStatus.Paused))
                {
                    item.Status = CoreItemStatus.Canceled;
                }

                playtoTaskList.Clear();
            }
        }

        /// <summary>
        /// This lock guards playtoTaskList and the decision to start the worker.
        /// </summary>
        private readonly object l = new object();
        private void PlayToDownloadAsync(CoreItemInfo item)
        {
            if(item == null)
                throw new ArgumentNullException("item");

            // An item that is already downloaded never starts or redirects the worker.
            if (item.Status == CoreItemStatus.Transferred)
                return;

            //image is raw or thumbnail is hardly decided by the item id. Here's temporay workaround to
            //judge if they come from the same image. If current's file length huger than 50KB, raw first.          
            if (worker.IsBusy)
            {
                if (current != null && current.ID != item.ID)
                {
                    var cif = current as CoreRawImageFileInfo;

                    if (cif != null)
                    {
                        var rif = item as CoreRawImageFileInfo;
                        //at now, current is thumbnail, not need to change status
                        if (rif != null && rif.ID == cif.ID)
                        {
                            return;
                        }

                        // The threshold is 51,200 bytes. For example, 2,000,000 long with
                        // 1,900,000 done leaves 100,000, so current is paused; with 1,980,000 done
                        // it leaves 20,000, so current finishes first.
                        var cIsImage = cif.Length > 50 * 1024;
                        var cFileLeftIsImage = (cif.Length - cif.BytesTransferred) > 50 * 1024;

                        if (cIsImage && cFileLeftIsImage)
                        {
                            //set current thumbnail to pause, in order to download raw
                            current.Status = CoreItemStatus.Paused;
                            return;
                        }
                    }
                }
            }
            else
                lock (l)
                {
                    // Busy is checked again under the lock because RunWorkerCompleted may start
                    // the worker at the same moment.
                    if (!worker.IsBusy)
                        worker.RunWorkerAsync(item.Context);
                }
        }

        private void Cancel(CoreItemInfo item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            item.Status = CoreItemStatus.Canceled;
        }

        private void ManageItemStatus(CoreItemInfo item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            // An item that is not a CoreFileInfo makes this cast throw InvalidCastException.
            var file = (CoreFileInfo)item;

            // An already-downloaded file is marked Transferred, and a skip message naming it is
            // sent to the target device over the command channel.
            if (file.IsDownloaded)
            {
                file.Status = CoreItemStatus.Transferred;
                Logger.Trace("ManageItemStatus: Skip file {0} as it's already transferred.", item.FullName);

                var skipMessage = new SkipMessageContent
                {
                    ID = file.ID,
                    IsCollection = false,
                    Path = file.RemoteLocalPath,
                    ContentType = file.FileType.ToString().ToLowerInvariant()
                };

                var message = new SkipMessage(file.Context.TargetDevice, skipMessage);
                file.Context.CommandChannel.SendAsync(message, null);
            }
        }

        private void MergePlayToAddList(LinkedList<CoreItemInfo> addedPlaytoList)
        {
            // Items are taken from the end of the added list and each is put at the front. Added
            // [A, B, C] ends up as A, B, C ahead of the earlier items, and the caller's list is
            // emptied.
            while (addedPlaytoList.Count > 0)
            {
                lock (l)
                {
                    var item = addedPlaytoList.Last.Value;
                
                    // An item already listed and not transferring is removed here. If it is still
                    // waiting, the check below puts it back at the front.
                    if (playtoTaskList.Contains(item))
                    {
                        if (item.Status != CoreItemStatus.Transferring)
                        {
                            playtoTaskList.Remove(item);
                            Logger.Trace("playtoTaskList Remove exist item, name=" + item.FullName + ", status=" + item.Status.ToString());
                        }
                    }
                    else
                    {
                        ManageItemStatus(item);
                        // The status is set to Pending after ManageItemStatus. A Transferred
                        // status it may have just set is kept, since a file's Transferred status
                        // no longer changes, so an already-downloaded file is not queued again.
                        item.Status = CoreItemStatus.Pending;
                        // The timer handlers are attached only for items not already listed, so an
                        // item moved to the front does not get them twice.
                        item.TransferBegan += () =>
                        {
                            item.TransferBeginTime = DateTime.Now;
                            TransferTimerHelper.InitTransferTimer(item);
                        };
                        item.TransferEnded += () =>
                        {
                            item.TransferEndTime = DateTime.Now;
                            TransferTimerHelper.CloseTransferTimer(item);
                        };

                    }
                    // An unset status counts as waiting, the same as Pending or Paused.
                    if ((item.Status == default(CoreItemStatus)) || (item.Status == CoreItemStatus.Paused) || (item.Status == CoreItemStatus.Pending))
                    {
                        playtoTaskList.AddFirst(item);
                        Logger.Trace("playtoTaskList add item, name=" + item.FullName);
                    }
                
                    addedPlaytoList.RemoveLast();
                }
            }
        }

        private Helper.Tuple<CoreItemInfo, LinkedList<CoreItemInfo>> GetNext()
        {
            lock (l)
            {
                if (playtoTaskList.Count > 0)
                {
                    // The first waiting item in list order is chosen, from a snapshot taken under
                    // the lock.
                    var next = playtoTaskList.Where(item => item.Status == default(CoreItemStatus) || item.Status == CoreItemStatus.Paused || item.Status == CoreItemStatus.Pending).ToList();

                    if (next == null || next.Count == 0)
                        return null;

                    return MakeTuple(next.FirstOrDefault(), playtoTaskList);
                }

                return null;
            }
        }

        private Helper.Tuple<CoreItemInfo, LinkedList<CoreItemInfo>> MakeTuple(CoreItemInfo info, LinkedList<CoreItemInfo> list)
        {
            return new Helper.Tuple<CoreItemInfo, LinkedList<CoreItemInfo>>(info, list);
        }
        
        private void DownloadImageFile(CoreFileInfo file)
        {
            if (file == null)
                throw new ArgumentNullException("file");

            var directory = Path.GetDirectoryName(file.FullName);
            if (directory != null)
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

            var downloader = new HttpDownloader();
            var uri = GetFileInfoUri(file);
            Logger.Trace("PlayToDownloadFile: Uri: {0}", uri);

            var local = new HttpDownloadState(file);

            // A leftover temp file or a paused item resumes from BytesTransferred. For example, a
            // length of 1000 with 400 done requests bytes 400 to 999.
            if (File.Exists(local.TempFile) ||
                file.Status == CoreItemStatus.Paused)
            {
                downloader.Range = new HttpRange
                {
                    Begin = file.BytesTransferred,
                    End = file.Length - 1
                };
                file.Status = CoreItemStatus.Pending;
            }

            downloader.DownloadStarted += s => { s.FileInfo.Status = CoreItemStatus.Transferring; };
            downloader.BytesDownloaded += (s, l) => { s.FileInfo.BytesTransferred += l; };

            // The temp file is renamed first, and the file becomes Transferred only if the rename
            // did not set Error.
            downloader.DownloadStopping += s =>
            {
                ManageFileRenaming(file, s);
                if (file.Status != CoreItemStatus.Error)
                    s.FileInfo.Status = CoreItemStatus.Transferred;
            };

            downloader.DownloadTimedOut += s => { s.FileInfo.Status = CoreItemStatus.Error; };
            downloader.BeginDownload(uri, local);
            // This blocks the worker until this file's download ends.
            downloader.EndDownload(downloader.AsyncResult);

            switch (file.Status)
            {
                case CoreItemStatus.Transferred:
                    // The local file gets the item's LastWriteTime.
                    file.FileInfo.LastWriteTime = file.LastWriteTime;
                    break;
                case CoreItemStatus.Error:
                    Logger.Warn("DownloadFile: Failed to download {0}: {1}", file, file.Status);
                    var info = new Helper.Tuple<CoreItemInfo, ErrorType>(file, ErrorType.DownloadError);
                    // A failure is broadcast with the "ErrorToken" token to any listeners
                    // registered for it.
                    Messenger.Default.Send(info, "ErrorToken");
                    break;
            }
        }

        private void ManageFileRenaming(CoreFileInfo file, HttpDownloadState state)
        {
            string originalName, tempName = state.LocalFile.FullName;
            // If a file already has the local name, the download is moved to a new name from
            // FileNamingHelper instead of replacing it.
            bool overwiteFile = File.Exists(tempName);

            originalName = overwiteFile ? FileNamingHelper.GetNewName(tempName) : tempName;

            try
            {
                File.Move(state.TempFile, originalName);
            }
            catch (Exception e)
            {
                Logger.Error(e, "ManageFileName: Caught unexpected exception.");
                // A failed move marks the item Error, so DownloadStopping does not mark it
                // Transferred.
                file.Status = CoreItemStatus.Error;
                return;
            }

            // After a rename the item's FullName and Name are updated to the name actually used.
            if (overwiteFile)
            {
                var current = file.Name;

                file.FullName = originalName;
                file.Name = Path.GetFileName(originalName);

                Logger.Trace("DownloadFile: File name was changed: New: {0}, Old: {1}", file.Name, current);
            }
        }

        private Uri GetFileInfoUri(CoreFileInfo fileinfo)
        {
            CoreDevice target = fileinfo.Context.TargetDevice;

            bool fileTypeIsImage = !(fileinfo is CoreThumbnailFileInfo); //Is not thumbnail image or video.

            // Only SpecialFileID is escaped. For thumbnails the filetype value carries extra kind,
            // width and height query parameters, and {6} places the device's download port after
            // the address.
            return new Uri(string.Format("http://{0}:{6}/download?metadatatype={1}&metadataid={2}&filetype={3}&msgid={4}&deviceid={5}",
                target.CurrentEndPoint.EndPoint.Address,
                fileinfo.FileType.ToString().ToLowerInvariant(),
                Uri.EscapeDataString(fileinfo.SpecialFileID),
                fileTypeIsImage ? GetRawImageSize() : "thumbnail&kind=2&width=256&height=256",
                fileinfo.ID,
                target.ID,
                target.DownloadPort));
        }

        private string GetRawImageSize()
        {
            return "raw";
         }
    }
}
