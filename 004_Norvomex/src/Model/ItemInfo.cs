/*
 * Observable view of a transfer item. Identity fields pass straight through to the wrapped
 * CoreItemInfo, while transfer state (sender, bytes, progress, speed and status) is kept here and
 * notifies bindings. FromCoreItemInfo builds one from a file or directory item.
 */
using Norvomex.Foundation.Core;
using GalaSoft.MvvmLight;

namespace Norvomex.Model
{
    public class ItemInfo : ObservableObject
    {
        /// <summary>
        /// Must be set before BytesTransferred, because that setter divides by Length, which it
        /// reads from this item.
        /// </summary>
        public CoreItemInfo SourceItem { get; set; }

        public string ID
        {
            get
            {
                return SourceItem.ID;
            }
        }
        public string Name
        {
            get
            {
                return SourceItem.Name;
            }
        }
        public string FullName
        {
            get
            {
                return SourceItem.FullName;
            }
        }
        public long Length
        {
            get
            {
                return SourceItem.Length;
            }
        }

        public CoreItemType Type
        {
            get
            {
                return SourceItem.Type;
            }
        }


        public CoreShareType ShareType
        {
            get
            {
                return SourceItem.ShareType;
            }
        }
        public string GroupType
        {
            get;
            set;
        }
        Device sender;
        public Device Sender
        {
            get
            {
                return sender;
            }
            set
            {
                Set(ref sender, value);
            }
        }

        long bytesTransferred;
        public long BytesTransferred
        {
            get
            {
                return bytesTransferred;
            }
            set
            {
                bytesTransferred = value;
                // Progress is a whole percent; Length 2000 and value 500 give 25. It is updated
                // only when it grows by at least one point and stays within 0 to 100, so a smaller
                // value never lowers it. BytesTransferred itself raises no change notice.
                var p = (int)(value * 100.0 / Length);
                if (p - progress >= 1 && p <= 100 && p >= 0)
                {
                    Progress = p;
                }
            }
        }
        int progress;

        public int Progress
        {
            get
            {
                return progress;
            }
            set
            {
                Set(ref progress, value);
            }
        }
        long transferSpeed;
        public long TransferSpeed
        {
            get
            {
                return transferSpeed;
            }
            set
            {
                Set(ref transferSpeed,value);
            }
        }
        CoreItemStatus status;
        public CoreItemStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                if (Set(ref status, value))
                {
                    // A received item that has failed has its Name and FullName announced again,
                    // so bindings read them once more from the source item.
                    if (status == CoreItemStatus.Failed &&
                        ShareType == CoreShareType.Received)
                    {
                        RaisePropertyChanged("FullName");
                        RaisePropertyChanged("Name");
                    }
                }
            }
        }

        /// <summary>
        /// Any type other than File is cast to CoreDirectoryInfo, so an item of another runtime
        /// type throws InvalidCastException. The initializer assigns SourceItem first because the
        /// BytesTransferred setter needs Length.
        /// </summary>
        internal static ItemInfo FromCoreItemInfo(CoreItemInfo item)
        {
            if (item.Type == CoreItemType.File)
            {
                var fileInfo = (CoreFileInfo)item;
                return new ItemInfo
                {
                    SourceItem = item,
                    BytesTransferred = fileInfo.BytesTransferred,
                    Status = fileInfo.Status
                };
            }
            else
            {
                var directoryInfo = (CoreDirectoryInfo)item;
                return new ItemInfo
                {
                    SourceItem = item,
                    BytesTransferred = directoryInfo.BytesTransferred,
                    Status = directoryInfo.Status
                };
            }
        }
    }
}
