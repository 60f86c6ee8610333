/*
 * Describes a discovery error for handlers: a DiscoveryExceptionType category plus a raw device
 * status and error code, all fixed at construction.
 */
using System;

namespace Norvomex.Discovery.Adapter
{
    /// <summary>
    /// Members take the implicit values 0, 1 and 2 in declaration order.
    /// </summary>
    public enum DiscoveryExceptionType
    {
        NetworkException,
        Reserver,
        NorvoMexException,
    }

    public class DiscoveryExceptionEventArgs : EventArgs
    {
        public DiscoveryExceptionEventArgs(DiscoveryExceptionType type,int deviceStatus,int errorcode)
        {
            this.Type = type;
            this.DeviceStatus = deviceStatus;
            this.ErrorCode = errorcode;
        }

        public DiscoveryExceptionType Type { get; private set; }
        public int DeviceStatus { get; private set; }
        public int ErrorCode { get; private set; }
    }
}
