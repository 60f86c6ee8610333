/*
 * Reads the cached bulletins that match the local platform into a dictionary keyed by guid. It
 * also keeps a per-bulletin read count, loaded at construction and written back on Dispose.
 * LoadAsync and UpdateHistoryAsync queue their work on the thread pool and report through
 * BulletinLoaded and BulletinHistoryUpdated, whose handlers run on that pool thread. Both share
 * the bulletins and readHistory dictionaries; UpdatingLock guards them against each other and
 * against Cleanup. Cleanup nulls everything, so work queued after Dispose finds null and returns.
 */
namespace Norvomex.Bulletin.Internal
{
    using System;
    using System.Collections.Generic;
    using NLog;
    using System.Threading;

    internal class BulletinLoader
    {
        /// <summary>
        /// 获取Logger。
        /// </summary>
        /// <value>
        /// Logger。
        /// </value>
        private static Logger Logger
        {
            get
            {
                return LogManager.GetCurrentClassLogger();
            }
        }

        public BulletinLoader(BulletinConfig config)
        {
            this.Initialize(config);
        }

        public void Dispose()
        {
            this.Cleanup();
        }

        public IDictionary<string, IBulletin> Bulletins
        {
            get
            {
                return this.bulletins;
            }
        }

        public void LoadAsync()
        {
            // Runs on a thread pool thread and returns at once. LoadingLock makes overlapping
            // calls run one after another; each call starts from an empty dictionary. UpdatingLock
            // keeps a history update off the read counts and the bulletins while they load.
            object loadingLock = this.LoadingLock ?? new object();
            object updatingLock = this.UpdatingLock ?? new object();
            ThreadPool.QueueUserWorkItem(delegate
            {
                lock (loadingLock)
                lock (updatingLock)
                {
                    if (this.bulletins == null)
                    {
                        return;
                    }

                    this.bulletins.Clear();

                    var matchedItemGuids = this.GetMatchedItemGuids();
                    // The first event carries the total and zero loaded, with no bulletin, before
                    // any content is read.
                    this.NotifyRegisters(matchedItemGuids.Count, 0, null);

                    foreach (var itemGuid in matchedItemGuids)
                    {
                        var bulletin = this.TryLoadBulletinContent(itemGuid);
                        if (bulletin != null)
                        {
                            this.bulletins.Add(bulletin.Guid, bulletin);
                        }

                        // Raised once per matched guid even when loading failed; then the loaded
                        // count stays unchanged and the bulletin is null. With three matches and
                        // the second failing, the events are (3,0,null), (3,1,b1), (3,1,null),
                        // (3,2,b3).
                        this.NotifyRegisters(matchedItemGuids.Count, this.bulletins.Count, bulletin);
                    }
                }
            });
        }

        public void UpdateHistoryAsync(string itemGuid, int readTimes)
        {
            object updatingLock = this.UpdatingLock ?? new object();
            ThreadPool.QueueUserWorkItem(delegate
            {
                lock (updatingLock)
                {
                    // Null only after Cleanup, so an update queued around Dispose is dropped.
                    if (this.readHistory == null)
                    {
                        return;
                    }

                    // Only a bulletin already loaded gets its ReadTimes changed and an event. The
                    // history entry below is written either way, so counts for bulletins not
                    // loaded are kept too.
                    if (this.Bulletins.ContainsKey(itemGuid))
                    {
                        var locobj = this.Bulletins[itemGuid];
                        var oldReadTimes = (locobj as Bulletin).ReadTimes;
                        var newReadTimes = readTimes;
                        ((Bulletin)locobj).ReadTimes = newReadTimes;

                        this.NotifyRegisters(locobj, oldReadTimes, newReadTimes);
                    }

                    // Held only in memory here; it reaches history.xml when Cleanup saves it.
                    if (this.readHistory.ContainsKey(itemGuid))
                    {
                        this.readHistory[itemGuid] = readTimes;
                    }
                    else
                    {
                        this.readHistory.Add(itemGuid, readTimes);
                    }
                }
            });
        }

        public event EventHandler<BulletinLoadedEventArgs> BulletinLoaded;

        public event EventHandler<BulletinHistoryUpdatedEventArgs> BulletinHistoryUpdated;

        // ================
        private void Initialize(BulletinConfig config)
        {
            this.Config = config;
            this.LoadingLock = new object();
            this.UpdatingLock = new object();
            this.bulletins = new Dictionary<string, IBulletin>();
            // Read once at construction and not guarded by a try, so whatever History.Load throws
            // leaves the constructor.
            this.readHistory = this.LoadReadHistory();
        }

        private void Cleanup()
        {
            // Saved, cleared and dropped under the update lock, so an update or a load that is
            // queued runs either before it all or after it, when it finds nothing to change.
            lock (this.UpdatingLock)
            {
                this.TrySaveReadHistory(this.readHistory);

                this.readHistory.Clear();
                this.readHistory = null;

                this.bulletins.Clear();
                this.bulletins = null;

                this.UpdatingLock = null;
                this.LoadingLock = null;
                this.Config = null;
            }
        }

        /// <summary>
        /// Loads the downloaded list and the platform description. Keeps, in list order, the guid
        /// of each item whose filter accepts the platform's app version, OS version, channel,
        /// language and region.
        /// </summary>
        private List<string> GetMatchedItemGuids()
        {
            var List = new List<string>();
            var checkObject = CheckList.Load(this.Config.ListFilePath);
            var platform = Platform.Load(this.Config.PlatformFilePath);

            foreach (var item in checkObject.Items)
            {
                if (item.Filter.IsMatched(
                    platform.AppVersion,
                    platform.OSVersion,
                    platform.AppChannel,
                    platform.OSLanguage,
                    platform.OSRegion
                    ))
                {
                    List.Add(item.Guid);
                }
            }

            return List;
        }

        /// <summary>
        /// Returns the text of the first resource whose language equals osLanguage, ignoring case.
        /// If none matches or its text is empty, it returns the first resource in the default
        /// language, and otherwise null. For example, a matching entry with empty text still falls
        /// through to the default-language entry.
        /// </summary>
        private string GetMatchedResource(List<Resource> resources, string osLanguage)
        {
            string result = null;

            foreach (var r in resources)
            {
                // Find current language resource.
                if (string.Compare(r.Language, osLanguage, true) == 0)
                {
                    result = r.Text;
                    break;
                }
            }

            if (string.IsNullOrEmpty(result))
            {
                foreach (var r in resources)
                {
                    // Find default language resource.
                    if (string.Compare(r.Language, Platform.DefaultLanguageValue, true) == 0)
                    {
                        result = r.Text;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one bulletin from items\&lt;guid&gt;\content.xml, localizing every text through
        /// GetMatchedResource and pointing each paragraph image at its local file. Any failure
        /// yields null and is logged: an unknown category, a missing More or Action, two paragraphs
        /// with the same Index, or a result that fails IsValid. One bad item therefore does not
        /// stop the loop in LoadAsync.
        /// </summary>
        private Bulletin TryLoadBulletinContent(string bulletinGuid)
        {
            Bulletin result = null;

            try
            {
                var platform = Platform.Load(this.Config.PlatformFilePath);

                result = new Bulletin(bulletinGuid);
                var content = Content.Load(this.Config.GetItemContentFilePath(bulletinGuid));

                result.Category = (BulletinCategory)Enum.Parse(typeof(BulletinCategory), content.Category, true);
                result.Title = this.GetMatchedResource(content.Title, platform.OSLanguage);
                result.Subject = this.GetMatchedResource(content.Subject, platform.OSLanguage);
                result.Paragraphs = new Dictionary<int, IBulletinParagraph>();

                foreach (var p in content.Paragraphs)
                {
                    var blpa = new BulletinParagraph();

                    blpa.Index = p.Index;
                    blpa.Image = this.Config.GetItemImageFilePath(bulletinGuid, p.Image);
                    blpa.Description = this.GetMatchedResource(p.Description, platform.OSLanguage);

                    var blac = new BulletinAction();
                    blac.Target = p.More.Target;
                    blac.Description = this.GetMatchedResource(p.More.Description, platform.OSLanguage);

                    blpa.More = blac;

                    result.Paragraphs.Add(blpa.Index, blpa);
                }

                var blac2 = new BulletinAction();
                blac2.Target = content.Action.Target;
                blac2.Description = this.GetMatchedResource(content.Action.Description, platform.OSLanguage);

                result.Action = blac2;

                // Guids never read have no history entry and start at zero.
                result.ReadTimes = this.readHistory.ContainsKey(result.Guid) ? this.readHistory[result.Guid] : 0;

                // A Title with no matching or default-language resource is null here, which makes
                // the bulletin invalid and drops it.
                if (!result.IsValid)
                {
                    throw new Exception("bulletin content is invalid.");
                }
            }
            catch (Exception e)
            {
                result = null;
                Logger.Error(e);
            }

            return result;
        }

        private IDictionary<string, int> LoadReadHistory()
        {
            IDictionary<string, int> result = new Dictionary<string, int>();
            var history = History.Load(this.Config.HistoryFilePath);

            foreach (var i in history.Items)
            {
                // Dictionary.Add throws on a guid listed twice in history.xml, and that exception
                // leaves the constructor.
                result.Add(i.Guid, i.ReadTimes);
            }

            return result;
        }

        private void TrySaveReadHistory(IDictionary<string, int> readHistory)
        {
            try
            {
                // An empty or null history is not written, so an existing history.xml stays as it
                // was.
                if ((readHistory != null) && (readHistory.Count > 0))
                {
                    var histiry = new History();

                    foreach (var pair in readHistory)
                    {
                        var page = new HistoryItem();
                        page.Guid = pair.Key;
                        page.ReadTimes = pair.Value;

                        histiry.Items.Add(page);
                    }

                    // Makes sure the cache folder exists before saving. Any failure here or in
                    // Save is only logged, so Dispose goes on.
                    this.Config.CreateFolder(this.Config.GetFolderPath(this.Config.HistoryFilePath));
                    histiry.Save(this.Config.HistoryFilePath);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        private void NotifyRegisters(int totalBulletinCount, int loadedBulletinCount, IBulletin lastLoadedBulletin)
        {
            var args = new BulletinLoadedEventArgs(totalBulletinCount, loadedBulletinCount, lastLoadedBulletin);

            // Copied to a local first, so a handler removed on another thread between the null
            // check and the call cannot cause a null invocation.
            var front = this.BulletinLoaded;
            if ((front != null) && (args != null))
            {
                front(this, args);
            }
        }

        private void NotifyRegisters(IBulletin bulletin, int oldReadTimes, int newReadTimes)
        {
            var args = new BulletinHistoryUpdatedEventArgs(bulletin, oldReadTimes, newReadTimes);

            var front = this.BulletinHistoryUpdated;
            if ((front != null) && (args != null))
            {
                front(this, args);
            }
        }

        private BulletinConfig Config { get; set; }

        private object LoadingLock { get; set; }

        private object UpdatingLock { get; set; }

        /// <summary>
        /// Keyed by bulletin guid; the same instance is handed out through Bulletins and refilled
        /// by each load.
        /// </summary>
        private IDictionary<string, IBulletin> bulletins;
        /// <summary>
        /// Maps bulletin guid to read count, covering bulletins not currently loaded as well.
        /// </summary>
        private IDictionary<string, int> readHistory;
    }
}
