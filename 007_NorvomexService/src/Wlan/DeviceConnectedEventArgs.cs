/*
 * Carries a connected device's raw MAC bytes and its authentication flag. The array reference is
 * stored as given, so later changes by the caller show through.
 */
using System;

namespace Norvomex.Service.Wlan
{
    public class DeviceConnectedEventArgs : EventArgs
    {
        public DeviceConnectedEventArgs( byte[] macAddress, bool authenticated )
        {
            PhysicalAddress = macAddress;
            IsAuthenticated = authenticated;
        }

        public byte[] PhysicalAddress
        {
            get;
            private set;
        }

        public bool IsAuthenticated
        {
            get;
            private set;
        }
    }
}
