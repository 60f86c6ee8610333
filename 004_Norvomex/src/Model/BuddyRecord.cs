/*
 * Observable record for a buddy with an id, avatar, name and timestamp; each setter notifies
 * bindings only when the value changes.
 */
using System;
using GalaSoft.MvvmLight;
using Norvomex.Foundation.Core;

namespace Norvomex.Model
{
    public class BuddyRecord : ViewModelBase
    {
        private CoreAvatar _avatar;
        private string _id = "";
        private string _name = "";
        private DateTime _timestamp = DateTime.Now;

        /// <summary>
        /// Defaults are an empty id and name, the Boy avatar, and the current local time.
        /// </summary>
        public BuddyRecord()
        {
            Id = "";
            Avatar = CoreAvatar.Boy;
            Name = "";
            Timestamp = DateTime.Now;
        }

        /// <summary>
        /// Copies the four values into a new record. The new record's constructor runs its defaults
        /// first and the initializer then overwrites them, so the clone carries the original
        /// timestamp, not a fresh one.
        /// </summary>
        public BuddyRecord Clone()
        {
            return new BuddyRecord()
            {
                Id = Id,
                Avatar = Avatar,
                Name = Name,
                Timestamp = Timestamp
            };
        }

        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                // Set returns false when the value is unchanged, so assigning the same id again
                // raises nothing.
                if (Set(ref _id, value))
                {
                    RaisePropertyChanged("Id");
                }
            }
        }
        public CoreAvatar Avatar
        {
            get
            {
                return _avatar;
            }
            set
            {
                if (Set(ref _avatar, value))
                {
                    RaisePropertyChanged("Avatar");
                }
            }
        }
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (Set(ref _name, value))
                {
                    RaisePropertyChanged("Name");
                }
            }
        }
        public DateTime Timestamp
        {
            get
            {
                return _timestamp;
            }
            set
            {
                if (Set(ref _timestamp, value))
                {
                    RaisePropertyChanged("Timestamp");
                }
            }
        }
    }
}
