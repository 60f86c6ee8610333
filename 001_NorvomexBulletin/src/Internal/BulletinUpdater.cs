/*
 * Runs one bulletin update pass on a thread-pool thread as five phases in fixed order. It waits
 * until the host answers a ping, prepares the local cache, compares the signed web flag and list
 * files with the local ones, downloads each new or changed item, then moves the downloaded flag
 * and list files into place and tidies removed items and the history. Each phase reports a start
 * and an end through BulletinsUpdated with a running total kept in TotalProgress. On failure a
 * phase reports ProgressEnd with the error and throws, which stops the pass. Passes on one
 * instance are serialized by UpdatingLock and share one WebClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using NLog;
using Norvomex.Updater.Helper;

namespace Norvomex.Bulletin.Internal
{
    class BulletinUpdater : IDisposable
    {
        #region Constructoring
        /// <summary>
        /// Only sets up state; nothing is fetched until UpdateAsync is called.
        /// </summary>
        public BulletinUpdater(BulletinConfig config)
        {
            this.Initialize(config);
        }
        #endregion
        #region Disposable
        /// <summary>
        /// If Dispose runs during a pass, the Waiting loop stops and later phases fail on the
        /// cleared Config, so the running pass logs an extra error.
        /// </summary>
        public void Dispose()
        {
            this.Cleanup();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Progress runs from 0 up to this value. Each phase adds ProgressUnit, except Downloading,
        /// which shares what is left among the items.
        /// </summary>
        public static int ProgressEnd { get { return 100; } }
        /// <summary>
        /// Sum of updated and removed items from the last finished pass. It is reset to 0 when a
        /// pass starts waiting, so it reads 0 while a pass runs and after one fails.
        /// </summary>
        public int UpdatesCount { get; private set; }
        #endregion
        #region Public
        /// <summary>
        /// Returns at once. The outcome is seen only through BulletinsUpdated events and the log,
        /// because every phase failure is caught and logged here.
        /// </summary>
        public void UpdateAsync()
        {
            // Captured before queuing so the worker locks on the same object even if Dispose
            // clears the property later; if Dispose already ran, a new object is used instead.
            object updatingLock = this.UpdatingLock ?? new object();
            ThreadPool.QueueUserWorkItem((object status) =>
            {
                // Holding the lock for the whole pass makes a second call wait for the first to
                // finish rather than share the WebClient and temp files with it.
                lock (updatingLock)
                {
                    try
                    {
                        this.Waiting();
                        this.Preparing();
                        List<CheckLisItem> updatedItems = null;
                        List<CheckLisItem> removedItems = null;
                        // Checking assigns both lists, empty when nothing changed, so Downloading
                        // and Cleaning never receive null from here.
                        this.Checking(out updatedItems, out removedItems);
                        this.Downloading(updatedItems);
                        this.Cleaning(updatedItems, removedItems);
                    }
                    catch (Exception e)
                    {
                        // Logs the wrapping phase exception; the phase itself has already logged
                        // the original error and notified listeners.
                        Logger.Error(e);
                        if (this.IsDisposed)
                        {
                            Logger.Error("update process failed cause updater instance was disposed already.");
                        }
                    }
                }
            });
        }
        #endregion
        #region Events
        public event EventHandler<BulletinUpdatedEventArgs> BulletinsUpdated;
        #endregion
        #region Helper members
        /// <summary>
        /// Used both as the ping timeout and as the sleep step between dispose checks while
        /// waiting.
        /// </summary>
        private static int IntervalInMilliseconds { get { return 1000; } }
        /// <summary>
        /// Number of one-second sleeps between ping attempts, so a retry comes about every 5 s plus
        /// the ping time.
        /// </summary>
        private static int WaitTimes { get { return 5; } }
        private static int ProgressUnit { get { return 5; } }
        private static int ProgressBegin { get { return 0; } }
        private static Logger Logger { get { return LogManager.GetCurrentClassLogger(); } }
        private bool IsDisposed { get; set; }
        private object UpdatingLock { get; set; }
        private BulletinConfig Config { get; set; }
        /// <summary>
        /// Last progress value reported; each phase starts from it and adds to it.
        /// </summary>
        private int TotalProgress { get; set; }
        private WebClient DownloadClient { get; set; }

        private void Initialize(BulletinConfig config)
        {
            this.IsDisposed = false;
            this.UpdatingLock = new object();
            // One WebClient serves every download of every pass and is disposed only in Cleanup.
            this.DownloadClient = new WebClient();
            this.Config = config;
            this.UpdatesCount = 0;
        }
        private void Cleanup()
        {
            // Further Dispose calls do nothing after the first.
            if (!this.IsDisposed)
            {
                this.IsDisposed = true;
                this.Config = null;
                this.DownloadClient.Dispose();
                this.DownloadClient = null;
                this.UpdatingLock = null;
                this.UpdatesCount = 0;
            }
        }
        /// <summary>
        /// Blocks until a ping to the configured host succeeds and retries without limit. Only
        /// Dispose ends an unsuccessful wait, and that ending is reported as a failure. Progress
        /// moves from 0 to 5.
        /// </summary>
        private void Waiting()
        {
            bool result = false;
            try
            {
                // Reporting 0 here resets TotalProgress left over from a previous pass.
                this.NotifyRegisters(BulletinUpdatePhase.Waiting, false, false, BulletinUpdater.ProgressBegin);
                this.UpdatesCount = 0;

                bool waitingResult = false;
                while (!this.IsDisposed)
                {
                    waitingResult = this.IsRemoteHostAvailable(this.Config.HostName);
                    if (waitingResult)
                    {
                        break;
                    }
                    else
                    {
                        // Sleeping in one-second steps lets Dispose end the wait within about a
                        // second.
                        for (int index = 0; index < BulletinUpdater.WaitTimes && !this.IsDisposed; index++)
                        {
                            Thread.Sleep(BulletinUpdater.IntervalInMilliseconds);
                        }
                    }
                }
                result = waitingResult;
                string messsage = waitingResult ? null : "remote host is not available.";
                this.NotifyRegisters(BulletinUpdatePhase.Waiting, true, waitingResult, BulletinUpdater.ProgressUnit, messsage);
                if (!waitingResult)
                {
                    BulletinUpdater.Logger.Error(messsage);
                }
            }
            catch (Exception e)
            {
                this.NotifyRegisters(BulletinUpdatePhase.Waiting, true, false, BulletinUpdater.ProgressEnd, e.Message);
                result = false;
                BulletinUpdater.Logger.Error(e);
            }
            finally
            {
                // Throwing from finally covers both a wait ended by Dispose and a caught
                // exception, so UpdateAsync skips every later phase.
                if (!result)
                {
                    throw new Exception("update process failed during waiting phase.");	
                }
            }
        }
        /// <summary>
        /// When Platform.Load reports a change, the platform file is saved and the whole cache
        /// folder is deleted; otherwise only the temp files in the cache folder are removed.
        /// Progress moves from 5 to 10.
        /// </summary>
        private void Preparing()
        {
            bool result = false;
            try
            {
                this.NotifyRegisters(BulletinUpdatePhase.Preparing, false, false, this.TotalProgress);
                Platform platform = Platform.Load(this.Config.PlatformFilePath);
                if (platform.HasChanged)
                {
                    this.Config.CreateFolder(this.Config.GetFolderPath(this.Config.PlatformFilePath));
                    platform.Save(this.Config.PlatformFilePath);
                    this.Config.DeleteFolder(this.Config.CacheFolderPath);
                }
                else
                {
                    this.Config.DeleteTempFiles(this.Config.CacheFolderPath);
                }

                this.NotifyRegisters(BulletinUpdatePhase.Preparing, true, true, this.TotalProgress + BulletinUpdater.ProgressUnit);
                result = true;
            }
            catch (Exception e)
            {
                this.NotifyRegisters(BulletinUpdatePhase.Preparing, true, false, BulletinUpdater.ProgressEnd, e.Message);
                result = false;
                BulletinUpdater.Logger.Error(e);
            }
            finally
            {
                if (!result)
                {
                    throw new Exception("update process failed during preparing phase.");
                }
            }
        }
        /// <summary>
        /// Downloads only the flag file when it is not newer; the list is fetched and diffed only
        /// when the web flag index is higher. Progress goes to 15 after the flag check and to 20 at
        /// the end.
        /// </summary>
        private void Checking(out List<CheckLisItem> updatedItems, out List<CheckLisItem> removedItems)
        {
            bool result = false;
            try
            {
                this.NotifyRegisters(BulletinUpdatePhase.Checking, false, false, this.TotalProgress);

                bool hasUpdates = this.CheckingFlag();
                this.NotifyRegisters(BulletinUpdatePhase.Checking, false, false, this.TotalProgress + BulletinUpdater.ProgressUnit);
                if (hasUpdates)
                {
                    this.CheckingList(out updatedItems, out removedItems);
                }
                else
                {
                    updatedItems = new List<CheckLisItem>();
                    removedItems = new List<CheckLisItem>();
                }

                this.NotifyRegisters(BulletinUpdatePhase.Checking, true, true, this.TotalProgress + BulletinUpdater.ProgressUnit);
                result = true;
            }
            catch (Exception e)
            {
                // Both out parameters must be assigned before the method leaves, including through
                // the throw in finally.
                updatedItems = new List<CheckLisItem>();
                removedItems = new List<CheckLisItem>();

                this.NotifyRegisters(BulletinUpdatePhase.Checking, true, false, BulletinUpdater.ProgressEnd, e.Message);
                result = false;
                BulletinUpdater.Logger.Error(e);
            }
            finally
            {
                if (!result)
                {
                    throw new Exception("update process failed during checking phase.");
                }
            }
        }
        private void Downloading(List<CheckLisItem> updatedItems)
        {
            bool result = false;
            try
            {
                this.NotifyRegisters(BulletinUpdatePhase.Downloading, false, false, this.TotalProgress);
                if (updatedItems.Count > 0)
                {
                    // Shares what is left before Cleaning among the items. After Checking,
                    // TotalProgress is 20, so 3 items get (100-5-20)/3 = 25 each, reported as 45,
                    // 70 and 95. Integer division can fall short: 4 items get 18 each and end at
                    // 92, and the report after the loop sets 95 either way.
                    int progress = (BulletinUpdater.ProgressEnd - BulletinUpdater.ProgressUnit - this.TotalProgress) / updatedItems.Count;
                    foreach (CheckLisItem item in updatedItems)
                    {
                        // The item folder is cleared first so files from an earlier download of
                        // the item do not remain beside the new ones.
                        this.Config.DeleteFolder(this.Config.GetItemFolderPath(item.Guid));

                        // A failed item download aborts the pass, so the list is not finalized in
                        // Cleaning and the next pass retries the item.
                        if (!this.DownloadItemFiles(item))
                        {
                            throw new Exception(string.Format("download item {0} failed.", item.Guid));
                        }

                        // NotifyRegisters stores the value, so each report adds one share to the
                        // previous item's total.
                        this.NotifyRegisters(BulletinUpdatePhase.Downloading, false, false, this.TotalProgress + progress);
                    }
                }
                this.NotifyRegisters(BulletinUpdatePhase.Downloading, true, true, BulletinUpdater.ProgressEnd - BulletinUpdater.ProgressUnit);
                result = true;
            }
            catch (Exception e)
            {
                this.NotifyRegisters(BulletinUpdatePhase.Downloading, true, false, BulletinUpdater.ProgressEnd, e.Message);
                result = false;
                BulletinUpdater.Logger.Error(e);
            }
            finally
            {
                if (!result)
                {
                    throw new Exception("update process failed during downloading phase.");
                }
            }
        }
        /// <summary>
        /// Runs only after every download succeeded. Moving the temp flag and list files into place
        /// is what makes the next CheckingFlag compare against the new index. Errors while removing
        /// items or updating the history are only traced and do not fail the phase.
        /// </summary>
        private void Cleaning(List<CheckLisItem> updatedItems, List<CheckLisItem> removedItems)
        {
            bool result = false;
            try
            {
                this.NotifyRegisters(BulletinUpdatePhase.Cleaning, false, false, this.TotalProgress);
                this.FinalFlagAndListFiles();
                this.TryRemoveUnreferencedItems(removedItems);
                this.TryUpdateHistory(updatedItems, removedItems);
                // Counts new, changed and removed items together, e.g. 2 new + 1 changed + 3
                // removed gives 6.
                this.UpdatesCount = (null == updatedItems ? 0 : updatedItems.Count) + (null == removedItems ? 0 : removedItems.Count);
                this.NotifyRegisters(BulletinUpdatePhase.Cleaning, true, true, BulletinUpdater.ProgressEnd);
                result = true;
            }
            catch (Exception e)
            {
                this.NotifyRegisters(BulletinUpdatePhase.Cleaning, true, false, BulletinUpdater.ProgressEnd, e.Message);
                result = false;
                BulletinUpdater.Logger.Error(e);
            }
            finally
            {
                if (!result)
                {
                    throw new Exception("update process failed during cleaning phase.");
                }
            }
        }
        /// <summary>
        /// Stores totalProgress first so the next phase starts from the value just reported.
        /// Handlers run synchronously on the worker thread while the update lock is held, so a slow
        /// handler delays the pass.
        /// </summary>
        private void NotifyRegisters(BulletinUpdatePhase phase, bool isPhaseFinished, bool isPhaseSuccessful, int totalProgress, string detail = null)
        {
            this.TotalProgress = totalProgress;
            BulletinUpdatedEventArgs e = new BulletinUpdatedEventArgs(phase, isPhaseFinished, isPhaseSuccessful, totalProgress, detail);
            // Copied to a local so an unsubscribe between the null check and the call cannot leave
            // a null delegate.
            EventHandler<BulletinUpdatedEventArgs> handler = this.BulletinsUpdated;
            if (null != handler && null != e)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Any ping exception, such as a name that cannot be resolved, counts as unavailable
        /// instead of failing the phase.
        /// </summary>
        private bool IsRemoteHostAvailable(string hostName)
        {
            bool result = false;
            try
            {
                Ping ping = new Ping();
                PingReply pingReply = ping.Send(this.Config.HostName, BulletinUpdater.IntervalInMilliseconds);
                result = (pingReply.Status == IPStatus.Success);
            }
            catch
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Creates the target folder first, then downloads through the shared WebClient. Errors are
        /// logged only at trace level and turned into false, so callers raise their own message.
        /// </summary>
        private bool TryDownloadFile(string webFileUrl, string localFileFullPath)
        {
            bool result = false;
            try
            {
                this.Config.CreateFolder(this.Config.GetFolderPath(localFileFullPath));
                this.DownloadClient.DownloadFile(this.Config.GetFileRequestUrl(webFileUrl), localFileFullPath);
                result = true;
            }
            catch (Exception e)
            {
                result = false;
                BulletinUpdater.Logger.Trace(e);
            }
            return result;
        }
        /// <summary>
        /// True only when XMLFileValidator reports FileTrusted; any other status counts as broken.
        /// </summary>
        private bool VerifySignature(string fileFullPath)
        {
            return XMLFileValidator.TrustStatus.FileTrusted == XMLFileValidator.GetTrustStatus(fileFullPath);
        }

        /// <summary>
        /// A local flag file that exists but fails verification aborts the check. A missing one
        /// loads as a default flag with index -1, so on a first run any web index of 0 or more
        /// counts as newer. Example: local index 7 and web index 8 give true; web index 7 gives
        /// false.
        /// </summary>
        private bool CheckingFlag()
        {
            bool result = false;
            if (File.Exists(this.Config.FlagFilePath) && !this.VerifySignature(this.Config.FlagFilePath))
            {
                throw new Exception("Local flag file was broken already.");
            }
            // The web flag lands in the temp path and replaces the local file only in Cleaning,
            // after all downloads have succeeded.
            if (!this.TryDownloadFile(this.Config.FlagFileUrl, this.Config.TempFlagFilePath))
            {
                throw new Exception("Download flag file from web failed.");
            }
            if (!this.VerifySignature(this.Config.TempFlagFilePath))
            {
                throw new Exception("Web flag file was broken already.");
            }
            CheckFlag localFlag = CheckFlag.Load(this.Config.FlagFilePath);
            CheckFlag webFlag = CheckFlag.Load(this.Config.TempFlagFilePath);
            result = (webFlag.LastUpdate.IsNewer(localFlag.LastUpdate));

            return result;
        }
        /// <summary>
        /// Diffs the two lists by Guid. A web item missing locally is new, one present locally with
        /// a higher ModifyTimes is changed, and a local item missing on the web is removed.
        /// Example: local {A:1, B:2} and web {A:2, C:0} give updated [C, A] and removed [B]. A
        /// missing local list loads as empty, so every web item is new.
        /// </summary>
        private void CheckingList(out List<CheckLisItem> updatedItems, out List<CheckLisItem> removedItems)
        {
            updatedItems = new List<CheckLisItem>();
            removedItems = new List<CheckLisItem>();
            if (File.Exists(this.Config.ListFilePath) && !this.VerifySignature(this.Config.ListFilePath))
            {
                throw new Exception("Local list file was broken already.");
            }
            if (!this.TryDownloadFile(this.Config.ListFileUrl, this.Config.TempListFilePath))
            {
                throw new Exception("Download list file from web failed.");
            }
            if (!this.VerifySignature(this.Config.TempListFilePath))
            {
                throw new Exception("Web list file was broken already.");
            }

            CheckList localList = CheckList.Load(this.Config.ListFilePath);
            CheckList webList = CheckList.Load(this.Config.TempListFilePath);

            // find new items
            IEnumerable<CheckLisItem> newItems = webList.Items.Where((CheckLisItem webItem) =>
            {
                return !localList.Items.Any((CheckLisItem localitem) => { return webItem.Guid == localitem.Guid; });
            });
            // find modified items
            IEnumerable<CheckLisItem> modfiedItems = webList.Items.Where((CheckLisItem webItem) =>
            {
                return localList.Items.Any((CheckLisItem localitem) => { return webItem.Guid == localitem.Guid && webItem.ModifyTimes > localitem.ModifyTimes; });
            });
            // merge new and modified items
            foreach (CheckLisItem item in newItems)
            {
                updatedItems.Add(item);
            }
            foreach (CheckLisItem item in modfiedItems)
            {
                updatedItems.Add(item);
            }
            // find removed items
            IEnumerable<CheckLisItem> redundancyItems = localList.Items.Where((CheckLisItem localItem) =>
            {
                return !webList.Items.Any((CheckLisItem webItem) => { return localItem.Guid == webItem.Guid; });
            });
            foreach (CheckLisItem item in redundancyItems)
            {
                removedItems.Add(item);
            }
        }
        /// <summary>
        /// Downloads and verifies the item's content file, then downloads each image it names. Any
        /// failure is traced and returns false, which Downloading turns into a failed pass; files
        /// already written stay until the folder is cleared on the next try.
        /// </summary>
        private bool DownloadItemFiles(CheckLisItem item)
        {
            bool result = false;
            try
            {
                if (!this.TryDownloadFile(this.Config.GetItemContentFileUrl(item.Guid), this.Config.GetItemContentFilePath(item.Guid)))
                {
                    throw new Exception(string.Format("download item {0} content file from web failed.", item.Guid));
                }
                if (!this.VerifySignature(this.Config.GetItemContentFilePath(item.Guid)))
                {
                    throw new Exception(string.Format("item {0} content file was broken already.", item.Guid));
                }
                // Content.Load returns a default Content when parsing fails, and its empty
                // Paragraphs list means no images are fetched.
                Content content = Content.Load(this.Config.GetItemContentFilePath(item.Guid));
                // A paragraph adds its image name only when it has one, so no file named "" is
                // requested.
                List<string> imageNames = this.ParseImageNames(content);
                foreach (string imageName in imageNames)
                {
                    if (!this.TryDownloadFile(this.Config.GetItemImageFileUrl(item.Guid, imageName), this.Config.GetItemImageFilePath(item.Guid, imageName)))
                    {
                        throw new Exception(string.Format("download item {0} image file {1} from web failed.", item.Guid, imageName));
                    }
                }
                result = true;
            }
            catch (Exception e)
            {
                result = false;
                BulletinUpdater.Logger.Trace(e);
            }
            return result;
        }
        /// <summary>
        /// An exception while reading the paragraphs, such as a null Paragraphs list, ends the scan
        /// and returns the names found so far.
        /// </summary>
        private List<string> ParseImageNames(Content content)
        {
            List<string> imageNames = new List<string>();
            try
            {
                foreach (Paragraph paragraph in content.Paragraphs)
                {
                    if (!string.IsNullOrEmpty(paragraph.Image))
                    {
                        imageNames.Add(paragraph.Image);
                    }
                }
            }
            catch { }
            return imageNames;
        }
        /// <summary>
        /// Afterwards the local flag carries the web index, so later passes find no update until
        /// the web index rises again.
        /// </summary>
        private void FinalFlagAndListFiles()
        {
            this.Config.MoveFile(this.Config.TempFlagFilePath, this.Config.FlagFilePath);
            this.Config.MoveFile(this.Config.TempListFilePath, this.Config.ListFilePath);
        }
        /// <summary>
        /// Deletes the folder of each removed item; the first error is traced and stops the
        /// remaining deletions.
        /// </summary>
        private void TryRemoveUnreferencedItems(List<CheckLisItem> removedItems)
        {
            try
            {
                if (null != removedItems && removedItems.Count > 0)
                {
                    foreach (CheckLisItem item in removedItems)
                    {
                        this.Config.DeleteFolder(this.Config.GetItemFolderPath(item.Guid));
                    }
                }
            }
            catch (Exception e)
            {
                BulletinUpdater.Logger.Trace(e);
            }
        }
        /// <summary>
        /// Drops the history entry of each removed item and resets ReadTimes to 0 for each updated
        /// item that has an entry; updated items without an entry get none. The file is saved even
        /// when nothing changed, and any error is only traced.
        /// </summary>
        private void TryUpdateHistory(List<CheckLisItem> updatedItems, List<CheckLisItem> remmovedItems)
        {
            try
            {
                History history = History.Load(this.Config.HistoryFilePath);

                int index = -1;
                foreach (CheckLisItem item in remmovedItems)
                {
                    index = FindFirstIndexOf(item.Guid, history.Items);
                    // Only the first entry with a matching Guid is removed, so duplicate entries
                    // stay.
                    if (index > -1) { history.Items.RemoveAt(index); }
                }
                foreach (CheckLisItem item in updatedItems)
                {
                    index = FindFirstIndexOf(item.Guid, history.Items);
                    if (index > -1) { history.Items[index].ReadTimes = 0; }
                }

                this.Config.CreateFolder(this.Config.GetFolderPath(this.Config.HistoryFilePath));
                history.Save(this.Config.HistoryFilePath);
            }
            catch (Exception e)
            {
                BulletinUpdater.Logger.Trace(e);
            }
        }
        /// <summary>
        /// Linear scan comparing Guid with ==, which is case-sensitive. Returns -1 for a null or
        /// empty list or when nothing matches.
        /// </summary>
        private int FindFirstIndexOf(string guid, List<HistoryItem> historyItems)
        {
            int result = -1;
            if (null != historyItems && historyItems.Count > 0)
            {
                for (int index = 0; index < historyItems.Count; index++)
                {
                    if (historyItems[index].Guid == guid)
                    {
                        result = index;
                        break;
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
