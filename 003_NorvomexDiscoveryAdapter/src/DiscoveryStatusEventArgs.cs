/*
 * Pairs a DiscoveryStatus with an EPCustomErrorCodeType for handlers of status changes; both are
 * set once in the constructor and are read-only outside it.
 */
using System;
using Norvomex.Discovery.Adapter.Type;

namespace Norvomex.Discovery.Adapter
{
    public class DiscoveryStatusEventArgs : EventArgs
    {
        public DiscoveryStatusEventArgs(DiscoveryStatus status, EPCustomErrorCodeType customErrorCode)
        {
            this.Status = status;
            this.CustomErrorCode = customErrorCode;
        }

        public DiscoveryStatus Status { get; private set; }
        public EPCustomErrorCodeType CustomErrorCode { get; private set; }
    }
}
