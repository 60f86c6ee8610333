/*
 * Bindable device model holding an id, a device id, a display name and an avatar. Each property
 * raises a change notification only when its value actually changes. A device can be filled from a
 * DeviceInfo, and its text form is the name.
 */
using System.Xml.Serialization;
using Norvomex.Common.Data;
using Norvomex.Common.Type;

namespace Norvomex.Models
{
    public class Device:NorvomexModelBase
    {
        public Device()
        { 
        }

        /// <summary>
        /// Copies the four values from DeviceInfo through the property setters, so each value that
        /// differs from the default also raises its notification.
        /// </summary>
        public Device(DeviceInfo info)
        {
            this.UID = info.UID;
            this.Name = info.Name;
            this.DeviceID = info.DeviceID;
            this.Avatar = info.Avatar;
        }

        private string _UID;
        public string UID
        {
            get
            {
                return this._UID;
            }
            set
            {
                // Set returns true only when the value differs, so assigning the same value again
                // raises nothing; the same pattern holds for every property here.
                if (this.Set(ref this._UID, value))
                {
                    this.CustomRaisePropertyChanged("UID");
                }
            }
        }

        private string _DeviceID;
        public string DeviceID 
        { 
            get
            {
                return this._DeviceID;
            }
            set
            {
                if (this.Set(ref this._DeviceID, value))
                {
                    this.CustomRaisePropertyChanged("DeviceID");
                }
            }
        }

        private string _Name;
        public string Name 
        { 
            get
            {
                return this._Name;
            }
            set
            {
                if (this.Set(ref this._Name, value))
                {
                    this.CustomRaisePropertyChanged("Name");
                }
            }
        }

        private AvatarType _Avatar;
        public AvatarType Avatar 
        { 
            get
            {
                return this._Avatar;
            }
            set
            {
                if (this.Set(ref this._Avatar, value))
                {
                    this.CustomRaisePropertyChanged("Avatar");
                }
            }
        }

        /// <summary>
        /// Returns the device name, or null if no name has been set.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
