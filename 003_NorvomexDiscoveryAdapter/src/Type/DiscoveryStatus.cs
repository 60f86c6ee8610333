/*
 * Outcomes of discovery operations, each with an explicit integer code.
 */
using System;

namespace Norvomex.Discovery.Adapter.Type
{
    public enum DiscoveryStatus
    {   
        /// <summary>
        /// Each failure sits five above its success counterpart, e.g. DiscoveryStartSucceed 2 pairs
        /// with DiscoveryStartFailed 7.
        /// </summary>
        InitSucceed = 0,
        UninitSucceed = 1,
        DiscoveryStartSucceed = 2,
        DiscoveryStopSucceed = 3,
        InitMessageSessionSucceed = 4,
        INIT_FAILED = 5,
        UninitFailed = 6,
        DiscoveryStartFailed = 7,
        DiscoveryStopFailed = 8,
        InitMessageSessionFailed = 9,
        Discoverable = 10,
        Undiscoverable = 11,
        UnkonwnDiscoveryStatusType = 12
    }
}
