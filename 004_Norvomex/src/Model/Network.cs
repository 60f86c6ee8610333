/*
 * Observable wrapper over a CoreNetwork that exposes its name and avatar. It also holds a status
 * and a password that notify on change, and two plain UI flags.
 */
using System;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Exceptions;
using Norvomex.Foundation.Network;
using GalaSoft.MvvmLight;

namespace Norvomex.Model
{
    public class Network : ObservableObject
    {
        private CoreNetwork coreNetwork;

        /// <summary>
        /// Null is rejected because Name and Avatar read the wrapped network directly.
        /// </summary>
        public Network(CoreNetwork coreNetwork)
        {
            if (coreNetwork == null)
            {
                throw new ArgumentNullException("coreNetwork");
            }
            SourceNetwork = coreNetwork;
        }

        public CoreNetwork SourceNetwork
        {
            get
            {
                return coreNetwork;
            }
            // Swapping the network announces Name and Avatar again, so bindings pick up the new
            // values.
            set
            {
                coreNetwork = value;
                RaisePropertyChanged("Name");
                RaisePropertyChanged("Avatar");
            }
        }
        public string Name
        {
            get
            {
                return coreNetwork.Name;
            }
        }
        /// <summary>
        /// These flags are plain auto-properties and raise no notification.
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
                return coreNetwork.Avatar;
            }
        }
        private NetWorkStatusType _Status;
        public NetWorkStatusType Status
        {
            get
            {
                return _Status;
            }
            // Set raises PropertyChanged only when the status actually changes.
            set
            {
                Set(ref _Status, value);
            }
        }
        private string _Password;
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                Set(ref _Password, value);
            }
        }
    }
}
