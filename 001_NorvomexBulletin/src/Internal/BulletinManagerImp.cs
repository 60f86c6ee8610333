/*
 * Front object that ties one BulletinConfig to an updater and a loader built on it. It passes each
 * public call straight to the matching asynchronous method and re-raises their events. Events are
 * forwarded with the original sender, the updater or loader, not this object, and on the thread
 * that raised them. Dispose unhooks and disposes the loader first, then the updater.
 */
namespace Norvomex.Bulletin.Internal
{
    using System;
    using NLog;
    using System.Collections.Generic;

    internal class BulletinManagerImp : IBulletinManager, IDisposable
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

        public BulletinManagerImp(string webSourceUrl, string localCachePath)
        {
            this.Initialize(webSourceUrl, localCachePath);
        }

        public void Dispose()
        {
            this.Cleanup();
        }

        /// <summary>
        /// Returns the loader's live dictionary, which a running Load clears and refills on a pool
        /// thread.
        /// </summary>
        public IDictionary<string, IBulletin> Bulletins
        {
            get
            {
                return this.Loader.Bulletins;
            }
        }

        public int UpdatesCount
        {
            get
            {
                return this.Updater.UpdatesCount;
            }
        }

        public void Update()
        {
            this.Updater.UpdateAsync();
        }

        public void Load()
        {
            this.Loader.LoadAsync();
        }

        public void UpdateHistory(string itemGuid, int readTimes)
        {
            this.Loader.UpdateHistoryAsync(itemGuid, readTimes);
        }

        public event EventHandler<BulletinUpdatedEventArgs> BulletinUpdated;

        public event EventHandler<BulletinLoadedEventArgs> BulletinLoaded;

        public event EventHandler<BulletinHistoryUpdatedEventArgs> BulletinHistoryUpdated;

        // ================
        private void Initialize(string webSourceUrl, string localCachePath)
        {
            this.Config = new BulletinConfig(webSourceUrl, localCachePath);

            this.Updater = new BulletinUpdater(this.Config);
            // Subscriptions are made right after each part is built, before any call can start
            // work that raises events.
            this.Updater.BulletinsUpdated += this.OnBulletinsUpdated;

            this.Loader = new BulletinLoader(this.Config);
            this.Loader.BulletinLoaded += this.OnBulletinLoaded;
            this.Loader.BulletinHistoryUpdated += this.OnBulletinHistoryUpdated;
        }

        private void Cleanup()
        {
            // Loader is null only after an earlier Cleanup, which makes a second Dispose do
            // nothing.
            if (this.Loader == null)
            {
                return;
            }

            // Handlers are removed before the loader is disposed, so events from a load still
            // running while Dispose waits for its lock are no longer passed on.
            this.Loader.BulletinHistoryUpdated -= this.OnBulletinHistoryUpdated;
            this.Loader.BulletinLoaded -= this.OnBulletinLoaded;
            this.Loader.Dispose();
            this.Loader = null;

            this.Updater.BulletinsUpdated -= this.OnBulletinsUpdated;
            this.Updater.Dispose();
            this.Updater = null;

            this.Config = null;
        }

        private void OnBulletinsUpdated(object sender, BulletinUpdatedEventArgs args)
        {
            // A local copy keeps a concurrent unsubscribe from nulling the delegate between check
            // and call; the other two forwarders do the same.
            var front = this.BulletinUpdated;
            if ((front != null) && (args != null))
            {
                front(sender, args);
            }
        }

        private void OnBulletinLoaded(object sender, BulletinLoadedEventArgs args)
        {
            var front = this.BulletinLoaded;
            if ((front != null) && (args != null))
            {
                front(sender, args);
            }
        }

        private void OnBulletinHistoryUpdated(object sender, BulletinHistoryUpdatedEventArgs args)
        {
            var front = this.BulletinHistoryUpdated;
            if ((front != null) && (args != null))
            {
                front(sender, args);
            }
        }

        private BulletinConfig Config { get; set; }

        private BulletinUpdater Updater { get; set; }

        private BulletinLoader Loader { get; set; }
    }
}
