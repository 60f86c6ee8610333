using System;
using System.Runtime.InteropServices;

namespace Norvomex.Foundation.Native
{
    /// <summary>
    /// The hosted-network (wlanapi), IP Helper, version and service-trigger (advapi32) members used
    /// by the hotspot service and its callers.
    /// </summary>
    public static partial class NativeMethods
    {
        #region wlanapi: hosted network

        public const uint WLAN_CLIENT_VERSION_VISTA = 2;
        public const uint WLAN_NOTIFICATION_SOURCE_HNWK = 0x00000080;
        public const int ERROR_SUCCESS = 0;

        /// <summary>
        /// WLAN_HOSTED_NETWORK_STATE. The client reads the wlan_hosted_network_* names, the service
        /// the short ones; both name the same values.
        /// </summary>
        public enum WlanHostedNetworkState
        {
            Unavailable = 0,
            Idle = 1,
            Active = 2,
            wlan_hosted_network_unavailable = Unavailable,
            wlan_hosted_network_idle = Idle,
            wlan_hosted_network_active = Active
        }

        public enum WlanHostedNetworkOpcode
        {
            ConnectionSettings = 0,
            SecuritySettings = 1,
            StationProfile = 2,
            Enable = 3
        }

        public enum WlanOpcodeValueType
        {
            QueryOnly = 0,
            SetByGroupPolicy = 1,
            SetByUser = 2,
            Invalid = 3
        }

        /// <summary>
        /// WLAN_HOSTED_NETWORK_REASON; only the values this code names are listed.
        /// </summary>
        public enum WlanHostedNetworkReason
        {
            Success = 0,
            Unspecified = 1,
            BadParameters = 2,
            ReadOnly = 6,
            PeerArrived = 20,
            PeerDeparted = 21,
            PeerTimeout = 22
        }

        public enum WlanHostedNetworkNotificationCode
        {
            StateChange = 0x00001000,
            PeerStateChange = 0x00001001,
            RadioStateChange = 0x00001002
        }

        public enum WlanHostedNetworkPeerAuthState
        {
            Invalid = 0,
            Authenticated = 1
        }

        public enum Dot11AuthAlgorithm
        {
            IEEE80211_Open = 1,
            IEEE80211_SharedKey = 2,
            WPA = 3,
            WPA_PSK = 4,
            WPA_None = 5,
            RSNA = 6,
            RSNA_PSK = 7
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WlanHostedNetworkConnectionSettings
        {
            public Helper.Wlan.Dot11Ssid hostedNetworkSSID;
            public uint dwMaxNumberOfPeers;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WlanHostedNetworkSecuritySettings
        {
            public Dot11AuthAlgorithm dot11AuthAlgo;
            public uint dot11CipherAlgo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WlanHostedNetworkPeerState
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] PeerMacAddress;
            public WlanHostedNetworkPeerAuthState PeerAuthState;
        }

        /// <summary>
        /// WLAN_HOSTED_NETWORK_STATUS without its trailing peer list.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanHostedNetworkStatus
        {
            public WlanHostedNetworkState HostedNetworkState;
            public Guid IPDeviceID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] wlanHostedNetworkBSSID;
            public uint dot11PhyType;
            public uint ulChannelFrequency;
            public uint dwNumberOfPeers;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WlanHostedNetworkDataPeerStateChange
        {
            public WlanHostedNetworkPeerState OldState;
            public WlanHostedNetworkPeerState NewState;
            public WlanHostedNetworkReason PeerStateChangeReason;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WlanNotificationData
        {
            public uint NotificationSource;
            public uint NotificationCode;
            public Guid InterfaceGuid;
            public uint dwDataSize;
            public IntPtr pData;
        }

        public delegate void WlanNotificationCallback(ref WlanNotificationData notificationData, IntPtr context);

        [DllImport("wlanapi.dll")]
        public static extern int WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out WlanHandle phClientHandle);

        [DllImport("wlanapi.dll")]
        public static extern void WlanFreeMemory(IntPtr pMemory);

        [DllImport("wlanapi.dll")]
        public static extern int WlanRegisterNotification(WlanHandle hClientHandle, uint dwNotifSource, bool bIgnoreDuplicate,
            WlanNotificationCallback funcCallback, IntPtr pCallbackContext, IntPtr pReserved, out uint pdwPrevNotifSource);

        [DllImport("wlanapi.dll")]
        public static extern int WlanHostedNetworkInitSettings(WlanHandle hClientHandle, out WlanHostedNetworkReason pFailReason, IntPtr pvReserved);

        [DllImport("wlanapi.dll")]
        public static extern int WlanHostedNetworkQueryProperty(WlanHandle hClientHandle, WlanHostedNetworkOpcode opCode,
            out uint pdwDataSize, out IntPtr ppvData, out WlanOpcodeValueType pWlanOpcodeValueType, IntPtr pvReserved);

        [DllImport("wlanapi.dll")]
        public static extern int WlanHostedNetworkSetProperty(WlanHandle hClientHandle, WlanHostedNetworkOpcode opCode,
            uint dwDataSize, IntPtr pvData, out WlanHostedNetworkReason pFailReason, IntPtr pvReserved);

        [DllImport("wlanapi.dll")]
        public static extern int WlanHostedNetworkQuerySecondaryKey(WlanHandle hClientHandle, out uint pdwKeyLength, out IntPtr ppucKeyData,
            out bool pbIsPassPhrase, out bool pbPersistent, out WlanHostedNetworkReason pFailReason, IntPtr pvReserved);

        [DllImport("wlanapi.dll")]
        public static extern int WlanHostedNetworkSetSecondaryKey(WlanHandle hClientHandle, uint dwKeyLength, byte[] pucKeyData,
            bool bIsPassPhrase, bool bPersistent, out WlanHostedNetworkReason pFailReason, IntPtr pvReserved);

        [DllImport("wlanapi.dll")]
        public static extern int WlanHostedNetworkForceStart(WlanHandle hClientHandle, out WlanHostedNetworkReason pFailReason, IntPtr pvReserved);

        [DllImport("wlanapi.dll")]
        public static extern int WlanHostedNetworkForceStop(WlanHandle hClientHandle, out WlanHostedNetworkReason pFailReason, IntPtr pvReserved);

        [DllImport("wlanapi.dll")]
        public static extern int WlanHostedNetworkQueryStatus(WlanHandle hClientHandle, out IntPtr ppWlanHostedNetworkStatus, IntPtr pvReserved);

        #endregion

        #region iphlpapi

        [DllImport("iphlpapi.dll", CharSet = CharSet.Unicode)]
        public static extern int GetAdapterIndex(string adapterName, out uint ifIndex);

        [DllImport("iphlpapi.dll")]
        public static extern int AddIPAddress(uint address, uint ipMask, uint ifIndex, out uint nteContext, out uint nteInstance);

        #endregion

        #region ntdll: version

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct OsVersionInfoEx
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public ushort wServicePackMajor;
            public ushort wServicePackMinor;
            public ushort wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Reports the version Windows really runs, whatever the exe's compatibility manifest says.
        /// </summary>
        [DllImport("ntdll.dll")]
        public static extern int RtlGetVersion(ref OsVersionInfoEx versionInfo);

        #endregion

        #region advapi32: service triggers

        public enum ServiceTriggerType : uint
        {
            Custom = 20
        }

        public enum ServiceTriggerAction : uint
        {
            ServiceStart = 1,
            ServiceStop = 2
        }

        public enum ServiceConfig2InfoLevel : uint
        {
            LaunchTrigger = 8
        }

        /// <summary>
        /// SERVICE_TRIGGER.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ServiceTrigger
        {
            public ServiceTriggerType dwTriggerType;
            public ServiceTriggerAction dwAction;
            public IntPtr pTriggerSubtype;
            public uint cDataItems;
            public IntPtr pDataItems;
        }

        /// <summary>
        /// SERVICE_TRIGGER_INFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ServiceTriggerInfo
        {
            public uint cTriggers;
            public IntPtr pTriggers;
            public IntPtr pReserved;
        }

        [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfig2W", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ChangeServiceConfig2(IntPtr hService, ServiceConfig2InfoLevel dwInfoLevel, IntPtr lpInfo);

        #endregion
    }
}
