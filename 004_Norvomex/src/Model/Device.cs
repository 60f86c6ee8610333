/*
 * Observable wrapper that exposes a CoreDevice's name, avatar and model to bindings, plus two UI
 * flags.
 */
using System;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Exceptions;
using GalaSoft.MvvmLight;

namespace Norvomex.Model
{
    public class Device : ObservableObject
    {
        private CoreDevice coreDevice;

        /// <summary>
        /// Null is rejected up front because every derived property reads from the wrapped device.
        /// </summary>
        public Device(CoreDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
            SourceDevice = device;
        }

        public CoreDevice SourceDevice
        {
            get
            {
                return coreDevice;
            }
            // Replacing the device raises change notices for all three derived properties, so
            // bindings read them again; DeviceName maps to the device's Model.
            set
            {
                coreDevice = value;
                RaisePropertyChanged("Name");
                RaisePropertyChanged("Avatar");
                RaisePropertyChanged("DeviceName");
            }
        }
        public string Name
        {
            get
            {
                return SourceDevice.Name;
            }
        }
        /// <summary>
        /// Plain auto-properties: changing these flags raises no notification.
        /// </summary>
        public bool IsAlreadyAddToInterface
        {
            get;
            set;
        }
        public bool? IsPCLAN
        {
            get;
            set;
        }

        public CoreAvatar Avatar
        {
            get
            {
                return SourceDevice.Avatar;
            }
        }

        public string DeviceName
        {
            get
            {
                return SourceDevice.Model;
            }
        }
    }
}
