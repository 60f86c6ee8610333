/*
 * Bindable entry in the transfer history. It holds an id, a time, a share role, the peer device's
 * name and avatar, the item type, the size and the full path. Each property raises a change
 * notification through the base class only when its value changes. The read-only ItemName, Date
 * and Time build display text from the path and timestamp and raise no notifications of their own.
 * Text fields start as empty strings, and the timestamp starts as the time of construction.
 */
using System;
using Norvomex.Common.Type;
using Norvomex.Share.Adapter;
using Norvomex.ViewModels;

namespace Norvomex.Models
{
    public class HistoryRecord : NorvomexModelBase
    {
        public String Guid
        {
            get { return _guid; }

            set
            {
                if (Set(ref _guid, value))
                {
                    CustomRaisePropertyChanged("Guid");
                }
            }
        }

        public DateTime Timestamp
        {
            get { return _timestamp; }

            set
            {
                if (Set(ref _timestamp, value))
                {
                    CustomRaisePropertyChanged("Timestamp");
                }
            }
        }

        private ShareRole _role;

        public ShareRole Role
        {
            get
            {
                return _role;
            }

            set
            {
                if (Set(ref _role, value))
                {
                    CustomRaisePropertyChanged("Role");
                }
            }
        }

        public string DeviceName
        {
            get { return _deviceName; }

            set
            {
                if (Set(ref _deviceName, value))
                {
                    CustomRaisePropertyChanged("DeviceName");
                }
            }
        }

        private AvatarType _deviceAvatar;

        public AvatarType DeviceAvatar
        {
            get
            {
                return _deviceAvatar;
            }

            set
            {
                if (Set(ref _deviceAvatar, value))
                {
                    CustomRaisePropertyChanged("DeviceAvatar");
                }
            }
        }

        private NorvoMexemType _itemType;

        public NorvoMexemType ItemType
        {
            get
            {
                return _itemType;
            }

            set
            {
                if (Set(ref _itemType, value))
                {
                    CustomRaisePropertyChanged("ItemType");
                }
            }
        }

        public long ItemSize
        {
            get { return _itemSize; }
            set
            {
                if (Set(ref _itemSize, value))
                {
                    CustomRaisePropertyChanged("ItemSize");
                }
            }
        }

        private long _itemSize;

        public string ItemFullPath
        {
            get { return _itemFullPath; }

            set
            {
                if (Set(ref _itemFullPath, value))
                {
                    CustomRaisePropertyChanged("ItemFullPath");
                }
            }
        }

        /// <summary>
        /// Returns the text after the last backslash of the path, so C:\Docs\a.txt gives a.txt. A
        /// path with no backslash returns whole, and one ending in a backslash gives an empty
        /// string. A null path throws inside, and the catch returns null.
        /// </summary>
        public String ItemName
        {
            get
            { 
                string itemName = ItemFullPath;

                try
                {
                    int s = ItemFullPath.LastIndexOf("\\");
                    if (-1 != s)
                    {
                        itemName = ItemFullPath.Substring(s + 1, (ItemFullPath.Length - s - 1));
                    }
                }
                catch (Exception)
                { }

                return itemName;
            }
        }

        /// <summary>
        /// Long date pattern of the current culture; changes to Timestamp raise no notification for
        /// this property.
        /// </summary>
        public String Date
        {
            get 
            {
                return Timestamp.ToLongDateString();
            }
        }

        /// <summary>
        /// Full date and time in the current culture's default format.
        /// </summary>
        public String Time
        {
            get
            {
                return Timestamp.ToString();
            }
        }

        private String _guid = "";
        /// <summary>
        /// Set when the record is constructed, so a new record not yet read from the database
        /// carries its creation time.
        /// </summary>
        private DateTime _timestamp = DateTime.Now;
        private string _deviceName = "";
        private string _itemFullPath = "";
    }
}
