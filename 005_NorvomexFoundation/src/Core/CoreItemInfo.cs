/*
 * Abstract base for the file and directory nodes of a transfer tree, holding identity, paths,
 * parent and root links and transfer progress. Byte counts climb the parent chain and are
 * published only at the root. TransferRate is published on every set. Subclasses decide how status
 * is handled and when a path is invalid, while path repair is shared here.
 */
using System;
using System.Linq;
using Norvomex.Foundation.Channels.UnsecureProtocol;
using System.Timers;
using GalaSoft.MvvmLight.Messaging;
using System.IO;

namespace Norvomex.Foundation.Core
{
    public abstract class CoreItemInfo
    {
        protected CoreItemInfo(string id = null)
        {
            // Without an id, a new Guid in "N" format is used: 32 hex digits with no hyphens.
            ID = id ?? Guid.NewGuid().ToString("N");
        }

        public string ID { get; internal set; }

        public string Name { get; internal set; }

        public string FullName { get; internal set; }

        public string RemoteLocalPath { get; internal set; }

        public CoreItemType Type { get; set; }

        public long Length { get; set; }

        public abstract long ActualLength { get; }

        public virtual CoreContext Context { get; set; }

        public CoreShareType ShareType { get; set; }

        internal virtual CoreSession Session { get; set; }
   
        private long bytesTransferred;
        public long BytesTransferred
        {
            get
            { 
                return bytesTransferred; 
            } 
            set 
            {
                // A root publishes the old and new total; a child adds only its change to the
                // parent, which repeats this until a root is reached. For example, a child going
                // from 10 to 30 moves a parent at 100 to 120.
                if (Parent == null)
                    Messenger.Default.Send<PropertyChangedMessage<long>>(new PropertyChangedMessage<long>(this, bytesTransferred, value, "BytesTransferred"), token:"BytesTransferredToken");
                else
                {
                    long of = Parent.BytesTransferred,
                        dif = value - bytesTransferred;
                    Parent.BytesTransferred = of + dif;
                }
                this.bytesTransferred = value;
            }
        }
        internal long? PreviousBytesTransferred { get; set; }


        public abstract CoreItemStatus Status { get; set; }

        /// <summary>
        /// Transferred moves up only when every sibling is Transferred (an empty folder has nothing
        /// to transfer and never holds it up), while Error moves up at once. Other states never
        /// reach the parent from here.
        /// </summary>
        protected void ManagerParentStatus()
        {
            if (Parent == null)
            {
                return;
            }
            // Setting Parent.Status runs the parent's own setter, which calls this method again,
            // so the change climbs toward the root.
            if (Status == CoreItemStatus.Transferred)
            {
                if (Parent.Children.All(c => c.Status == CoreItemStatus.Transferred || (c is CoreDirectoryInfo && ((CoreDirectoryInfo)c).FileCount == 0)))
                {
                    Parent.Status = CoreItemStatus.Transferred;
                }
            }
            if (Status == CoreItemStatus.Error)
            {
                Parent.Status = CoreItemStatus.Error;
            }
        }

        public abstract bool IsDownloaded { get; }

        /// <summary>
        /// Any terminal outcome counts, including failure and cancellation.
        /// </summary>
        public bool IsTransferred { get { return this.Status == CoreItemStatus.Transferred || this.Status == CoreItemStatus.Canceled || this.Status == CoreItemStatus.Error; } }

        public abstract bool Exists { get; }

        public ErrorType Error { get; set; }

        public CoreDirectoryInfo Parent { get; set; }

        public CoreDirectoryInfo Root { get; set; }

        internal Action TransferBegan { get; set; }

        internal Action TransferEnded { get; set; }

        public DateTime TransferBeginTime { get; set; }

        public DateTime TransferEndTime { get; set; }

        internal Timer TransferTimer { get; set; }
        private long transferRate;
        public long TransferRate
        {
            get
            {
                return this.transferRate;
            }
            set
            {
                // Published on every set, even when the value is unchanged.
                Messenger.Default.Send<PropertyChangedMessage<long>>(new PropertyChangedMessage<long>(this, this.transferRate, value, "TransferRate"), token: "ItemTransferRateToken");
                this.transferRate = value;
            }
        }

        protected string FixInvalidPath(string path)
        {
            // Only the last segment is sanitised, so separators survive; with no separator the
            // index is -1 and the whole string is treated. For example, C:\in\a:b?.txt becomes
            // C:\in\a_b_.txt.
            var index = path.LastIndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
            var value = path.Substring(index + 1).Replace(":", "_").Replace("*", "_").Replace("?", "_").Replace("\"", "_").Replace("<", "_").Replace(">", "_").Replace("|", "_");
            return path.Substring(0, index + 1) + value;
        }
        protected abstract bool IsPathInvalid(string path);

        public override string ToString()
        {
            // Produces the item type, a colon and the full path, such as "File: " followed by the
            // path.
            return string.Format("{0}: {1}", this.Type, FullName);
        }
    }
}
