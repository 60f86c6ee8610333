/*
 * Declares read-only contracts for a bulletin and a manager for bulletins. A bulletin has an
 * identifier, a category, a title and subject, numbered paragraphs, an action and a read count.
 * The manager updates and loads bulletins and records read counts, raising a separate event for
 * each.
 */
namespace Norvomex.Bulletin
{
    using System;
    using System.Collections.Generic;

    public enum BulletinCategory
    {
        Feature,
        Release,
        Urgent,
        Normal,
    }

    public interface IBulletin
    {
        string Guid
        {
            get;
        }

        BulletinCategory Category
        {
            get;
        }

        string Title
        {
            get;
        }

        string Subject
        {
            get;
        }

        /// <summary>
        /// Paragraphs are looked up by an integer key, and each paragraph also carries its own
        /// Index; this contract does not require the two to match.
        /// </summary>
        IDictionary<int, IBulletinParagraph> Paragraphs
        {
            get;
        }

        IBulletinAction Action
        {
            get;
        }

        int ReadTimes
        {
            get;
        }
    }

    public interface IBulletinAction
    {
        string Target
        {
            get;
        }

        string Description
        {
            get;
        }
    }

    /// <summary>
    /// The manager is disposable, so whoever creates it owns its lifetime and should dispose of it
    /// when done.
    /// </summary>
    public interface IBulletinManager : System.IDisposable
    {
        IDictionary<string, IBulletin> Bulletins    { get; }
        int UpdatesCount    { get; }
        
        void Update();
        void Load();
        /// <summary>
        /// Takes a bulletin's guid and its new read count; BulletinHistoryUpdated's arguments carry
        /// both the old and new counts for such a change.
        /// </summary>
        void UpdateHistory(string guid, int readTimes);

        event EventHandler<BulletinUpdatedEventArgs> BulletinUpdated;
        event EventHandler<BulletinLoadedEventArgs> BulletinLoaded;
        event EventHandler<BulletinHistoryUpdatedEventArgs> BulletinHistoryUpdated;
    }

    public interface IBulletinParagraph
    {
        int Index
        {
            get;
        }

        string Image
        {
            get;
        }

        string Description
        {
            get;
        }

        IBulletinAction More
        {
            get;
        }
    }
}
