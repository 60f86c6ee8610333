/*
 * Error codes reported alongside a discovery status; every member has an explicit value, so a raw
 * integer code can be cast straight to this type, and an integer not listed becomes an unnamed
 * value that Enum.IsDefined rejects.
 */
using System;

namespace Norvomex.Discovery.Adapter.Type
{
// Custom error code
    public enum EPCustomErrorCodeType
    {
        /// <summary>
        /// NO_ERR is zero, so it is also the default value of an unassigned field of this type.
        /// </summary>
        NO_ERR = 0,
        ERROR_ACCESS_DENIED = 5,
        ERROR_INVALID_HANDLE = 6,
        ERROR_NOT_ENOUGH_MEMORY = 8,
        ERROR_OUTOFMEMORY = 14,
        ERROR_GEN_FAILURE = 31,
        ERROR_INVALID_PARAMETER = 87,
        ERROR_SERVICE_NOT_ACTIVE = 1062,
        ERROR_NOT_FOUND = 1168,
        ERROR_DUPLICATE_ITEM = 1169,
        ERROR_INVALID_SERVER_STATE = 1352,
        ERROR_INVALID_STATE = 5023,
        
        // ours
        ERROR_WIFI_CARD_DISABLED = 20000,
        ERROR_SOFTAP_DISABLED = 20001,
        ERROR_NO_SOFTAP_DRIVER = 20002,
        ERROR_NO_WIFI_DRIVER = 20003,
        /// <summary>
        /// The 802.11 warnings are not contiguous: A is 20004, while B, G, N, AC and unknown run
        /// from 20008 to 20012.
        /// </summary>
        ERROR_WARN_80211_A = 20004,
        ERROR_SPECIFIC_SSID_NOT_AVAILABLE = 20005,  // specific ssid not available
        ERROR_DHCP_FAILED = 20006,
        ERROR_SET_IP_FAILED = 20007,
        ERROR_WARN_80211_B = 20008,
        ERROR_WARN_80211_G = 20009,
        ERROR_WARN_80211_N = 20010,
        ERROR_WARN_80211_AC = 20011,
        ERROR_WARN_80211_UNKNOW = 20012,

        ERROR_DEVICE_LIB_FAIL = 20201,
        ERROR_BROADCAST_SOCKET_FAIL = 20202,
        ERROR_NOT_DISCOVERY_READY = 20203,
        ERROR_INVOKE_ORDER            = 20204,

        ERROR_MULTICAST_ADAPTER_DISABLED = 20205,
        ERROR_MULTICAST_NO_IP_ADDRESS = 20206,
    }
}
