/*
 * Carries a disconnected device's address, wrapping the raw MAC bytes in a PhysicalAddress when
 * the event args are constructed.
 */
using System;
using System.Net.NetworkInformation;

namespace Norvomex.Service.Wlan
{
    public class DeviceDisconnectedEventArgs : EventArgs
    {
        public DeviceDisconnectedEventArgs( byte[] macAddress )
        {
            PhysicalAddress = new PhysicalAddress( macAddress );
        }

        public PhysicalAddress PhysicalAddress
        {
            get;
            private set;
        }
    }
}
