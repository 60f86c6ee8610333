/*
 * Defines the payloads for the manager's three events: load progress, update-phase progress and
 * read-count changes. It also gives a static entry point that creates a manager and a helper that
 * tells whether a progress value marks the end of an update. Each event argument class is fixed
 * once built, since every property has a private setter assigned only in the constructor.
 */
namespace Norvomex.Bulletin
{
    using System;

    using Norvomex.Bulletin.Internal;

    /// <summary>
    /// Reports how many of the total bulletins have been loaded so far and which one was loaded
    /// last.
    /// </summary>
    public class BulletinLoadedEventArgs : EventArgs
    {
        public BulletinLoadedEventArgs(int totalBulletinCount, int loadedBulletinCount, IBulletin lastLoadedBulletin)
        {
            this.TotalBulletinCount = totalBulletinCount;
            this.LoadedBulletinCount = loadedBulletinCount;
            this.LastLoadedBulletin = lastLoadedBulletin;
        }

        public int LoadedBulletinCount
        {
            get;
            private set;
        }

        public int TotalBulletinCount
        {
            get;
            private set;
        }

        public IBulletin LastLoadedBulletin
        {
            get;
            private set;
        }
    }

    public class BulletinUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Detail is optional and stays null when omitted; TotalProgress is the overall figure that
        /// IsUpdateProcessFinished checks.
        /// </summary>
        public BulletinUpdatedEventArgs(BulletinUpdatePhase phase, bool isPhaseFinished, bool isPhaseSucessful, int totalProgress, string detail = null)
        {
            this.Phase = phase;
            this.IsPhaseFinished = isPhaseFinished;
            this.IsPhaseSuccessful = isPhaseSucessful;
            this.TotalProgress = totalProgress;
            this.Detail = detail;
        }

        public BulletinUpdatePhase Phase
        {
            get;
            private set;
        }

        public bool IsPhaseFinished
        {
            get;
            private set;
        }

        public bool IsPhaseSuccessful
        {
            get;
            private set;
        }

        public int TotalProgress
        {
            get;
            private set;
        }

        public string Detail
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Carries both counts so handlers can see the change, for example old 2 and new 3 after one
    /// more read.
    /// </summary>
    public class BulletinHistoryUpdatedEventArgs : EventArgs
    {
        public BulletinHistoryUpdatedEventArgs(IBulletin bulletin, int oldReadTimes, int newReadTimes)
        {
            this.Bulletin = bulletin;
            this.OldReadTimes = oldReadTimes;
            this.NewReadTimes = newReadTimes;
        }

        public IBulletin Bulletin
        {
            get;
            private set;
        }

        public int OldReadTimes
        {
            get;
            private set;
        }

        public int NewReadTimes
        {
            get;
            private set;
        }
    }

    public static class BulletinManager
    {
        /// <summary>
        /// Hides the implementation type behind IBulletinManager; localCachePath may be left null
        /// and is passed through unchanged.
        /// </summary>
        public static IBulletinManager CreateInstance(string webSourceUrl, string localCachePath = null)
        {
            return new BulletinManagerImp(webSourceUrl, localCachePath);
        }

        /// <summary>
        /// Only an exact match with the updater's end value counts, so any other number, higher or
        /// lower, returns false.
        /// </summary>
        public static bool IsUpdateProcessFinished(int totalProgress)
        {
            return (totalProgress == BulletinUpdater.ProgressEnd);
        }
    }

    public enum BulletinUpdatePhase
    {
        Waiting,
        Preparing,
        Checking,
        Downloading,
        Cleaning,
    }
}
