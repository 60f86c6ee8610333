/*
 * Models a directory as a node in a tree of CoreItemInfo entries whose children are either
 * supplied by the caller or read lazily from disk. Context, Session and the Pending and Canceled
 * statuses flow down to the children. Sizes, file counts and the downloaded state are summed or
 * combined up from the children. Status changes on a root are published through the MVVM Light
 * messenger, and the shared ManagerParentStatus step carries Transferred and Error back up to the
 * parent.
 */
using Norvomex.Foundation.Channels.UnsecureProtocol;
using Norvomex.Foundation.ComponentModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Norvomex.Foundation.Helper;
using GalaSoft.MvvmLight.Messaging;

namespace Norvomex.Foundation.Core
{
    public sealed class CoreDirectoryInfo : CoreItemInfo
    {
        public CoreDirectoryInfo(string fullname, bool root)
            : this(fullname, null, root)
        { }
        /// <summary>
        /// Passing a non-null id starts an empty child list, so Children never scans the disk and
        /// the caller fills the tree; with a null id the first read of Children lists the folder's
        /// contents. A root node points Root at itself.
        /// </summary>
        public CoreDirectoryInfo(string fullname, string id = null, bool root = false)
            : base(id)
        {
            if (string.IsNullOrEmpty(fullname))
            {
                throw new ArgumentNullException("fullname");
            }
            if (this.IsPathInvalid(fullname))
            {
                // An unusable path is rewritten by replacing reserved characters in its last
                // segment rather than rejected.
                fullname = this.FixInvalidPath(fullname);
            }
            if (id != null)
            {
                this.children = new List<CoreItemInfo>();
            }
            this.Type = CoreItemType.Directory;
            this.FullName = fullname;
            this.Name = Path.GetFileName(this.FullName);
            if (root)
            {
                this.Root = this;
            }
        }

        /// <summary>
        /// A new DirectoryInfo is built on every read, so nothing is kept between calls.
        /// </summary>
        public DirectoryInfo DirectoryInfo { get { return new DirectoryInfo(this.FullName); } }

        public override CoreContext Context
        {
            get
            { return base.Context; }
            set
            {
                base.Context = value;
                // Reading Children here can start the lazy disk scan when no list has been set
                // yet.
                foreach (var child in this.Children)
                {
                    child.Context = value;
                }
            }
        }

        internal override CoreSession Session
        {
            get
            { return base.Session; }
            set
            {
                base.Session = value;
                foreach (var child in this.Children)
                {
                    child.Session = value;
                }
            }
        }

        /// <summary>
        /// Sums ActualLength recursively, so nested folders add their files' current on-disk sizes;
        /// an empty folder yields 0.
        /// </summary>
        public override long ActualLength { get { return this.Children.Sum(child => child.ActualLength); } }

        private CoreItemStatus status;

        public override CoreItemStatus Status
        {
            get
            { return this.status; }

            set
            {
                if (this.status == value) {
                    return;
                }
                if (this.Parent == null)
                {
                    // Only a root publishes, and it sends the old and new value before the field
                    // changes.
                    Messenger.Default.Send<PropertyChangedMessage<CoreItemStatus>>(new PropertyChangedMessage<CoreItemStatus>(this, this.status, value, "ItemStatus"), token: "ItemStatusToken");
                }
                this.status = value;
                // Only Pending and Canceled cascade down; Transferred and Error instead reach a
                // directory from its children through ManagerParentStatus.
                if (value == CoreItemStatus.Pending || value == CoreItemStatus.Canceled)
                {
                    foreach (var child in this.Children)
                    {
                        child.Status = value;
                    }
                }
                this.ManagerParentStatus();
            }
        }

        private List<CoreItemInfo> children;

        public List<CoreItemInfo> Children
        {
            get
            {
                if (children == null)
                {
                    children = new List<CoreItemInfo>();
                    var directory = this.DirectoryInfo;
                    // Only the top level is listed; entries carrying any of the excluded
                    // attributes are skipped.
                    var dirs = directory.GetDirectories("*", SearchOption.TopDirectoryOnly);
                    // Assigning Context in the initializer runs the new child's Context setter,
                    // which reads that child's Children, so the scan walks the whole subtree
                    // before this loop continues.
                    foreach (var dir in dirs.Where(c => !c.Attributes.HasFlag(FileAttributes.Hidden) &&
                    !c.Attributes.HasFlag(FileAttributes.System) &&
                   !c.Attributes.HasFlag(FileAttributes.Device) &&
                  !c.Attributes.HasFlag(FileAttributes.Temporary) &&
                  !c.Attributes.HasFlag(FileAttributes.SparseFile) &&
                  !c.Attributes.HasFlag(FileAttributes.Encrypted) &&
                  !c.Attributes.HasFlag(FileAttributes.IntegrityStream) &&
                  !c.Attributes.HasFlag(FileAttributes.NoScrubData)).Select(c => new CoreDirectoryInfo(c.FullName, root: false)
                  {
                      Parent = this,
                      Root = this.Root,
                      Context = this.Context,
                      Session = this.Session
                  }))
                    {
                        // The stored Length is set to the size actually on disk, so a scanned tree
                        // reports current sizes.
                        dir.Length = dir.ActualLength;
                        children.Add(dir);
                    }
                    // Files pass through the same attribute filter, and each gets Length from its
                    // current on-disk size.
                    var files = directory.GetFiles("*.*", SearchOption.TopDirectoryOnly);
                    foreach (var file in files.Where(
                        c => !c.Attributes.HasFlag(FileAttributes.Hidden) &&
                    !c.Attributes.HasFlag(FileAttributes.System) &&
                   !c.Attributes.HasFlag(FileAttributes.Device) &&
                  !c.Attributes.HasFlag(FileAttributes.Temporary) &&
                  !c.Attributes.HasFlag(FileAttributes.SparseFile) &&
                  !c.Attributes.HasFlag(FileAttributes.Encrypted) &&
                  !c.Attributes.HasFlag(FileAttributes.IntegrityStream) &&
                  !c.Attributes.HasFlag(FileAttributes.NoScrubData)).Select(c => new CoreFileInfo(c.FullName, null)
                  {
                      Parent = this,
                      Root = this.Root,
                      Context = this.Context,
                      Session = this.Session
                  }))
                    {
                        file.Length = file.ActualLength;
                        children.Add(file);
                    }
                }
                return children;
            }
            set
            {
                if (value == null) {
                    // A null list is refused because the aggregates in this class enumerate
                    // Children.
                    throw new ArgumentNullException("value");
                }
                children = value;
            }
        }

        public long FileCount
        {
            get
            {
                // Counts files recursively: a folder adds its own FileCount instead of 1, so a
                // folder with two files and a subfolder of three reports 5, and an empty folder
                // reports 0.
                return this.Children.Sum(child =>
                {
                    var directory = child as CoreDirectoryInfo;
                    return directory != null ? directory.FileCount : 1;
                });
            }
        }

        /// <summary>
        /// All over an empty list is true, so an empty folder counts as downloaded; checking files
        /// also updates their Status and BytesTransferred as a side effect.
        /// </summary>
        public override bool IsDownloaded { get { return this.Children.All(child => child.IsDownloaded); } }

        public override bool Exists
        {
            get { return Directory.Exists(this.FullName); }
        }

        /// <summary>
        /// Depth-first search that compares metaDataID with each file's FullName, not its ID, and
        /// returns the first match or null; directories themselves never match.
        /// </summary>
        internal CoreFileInfo GetChildByID(string metaDataID)
        {
            foreach (var child in this.Children)
            {
                var file = child as CoreFileInfo;
                if (file != null && file.FullName == metaDataID)
                {
                    return file;
                }
                var dir = child as CoreDirectoryInfo;
                if (dir != null)
                {
                    var childFile = dir.GetChildByID(metaDataID);
                    if (childFile != null)
                    {
                        return childFile;
                    }
                }
            }
            return null;
        }

        protected override bool IsPathInvalid(string path)
        {
            DirectoryInfo directory = null;
            try
            {
                directory = new DirectoryInfo(path);
            }
            catch (ArgumentException) { }
            catch (PathTooLongException) { }
            catch (NotSupportedException) { }
            // The path is invalid only when the DirectoryInfo constructor throws one of the three
            // caught exceptions; any other exception reaches the caller.
            return directory == null;
        }
    }
}
