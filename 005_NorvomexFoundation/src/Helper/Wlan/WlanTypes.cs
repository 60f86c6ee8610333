namespace Norvomex.Foundation.Helper.Wlan
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// WLAN_INTERFACE_STATE.
    /// </summary>
    public enum WlanInterfaceState
    {
        NotReady = 0,
        Connected = 1,
        AdHocNetworkFormed = 2,
        Disconnecting = 3,
        Disconnected = 4,
        Associating = 5,
        Discovering = 6,
        Authenticating = 7
    }

    /// <summary>
    /// DOT11_BSS_TYPE.
    /// </summary>
    public enum Dot11BssType
    {
        Infrastructure = 1,
        Independent = 2,
        Any = 3
    }

    /// <summary>
    /// WLAN_CONNECTION_MODE.
    /// </summary>
    public enum WlanConnectionMode
    {
        Profile = 0,
        TemporaryProfile,
        DiscoverySecure,
        DiscoveryUnsecure,
        Auto,
        Invalid
    }

    [Flags]
    public enum WlanConnectionFlags
    {
        HiddenNetwork = 1,
        AdhocJoinOnly = 2,
        IgnorePrivacyBit = 4,
        EapolPassthrough = 8
    }

    [Flags]
    public enum WlanGetAvailableNetworkFlags
    {
        IncludeAllAdhocProfiles = 1,
        IncludeAllManualHiddenProfiles = 2
    }

    [Flags]
    public enum WlanProfileFlags
    {
        AllUser = 0,
        GroupPolicy = 1,
        User = 2
    }

    /// <summary>
    /// WLAN_INTF_OPCODE, the values WlanClient queries.
    /// </summary>
    public enum WlanIntfOpcode
    {
        InterfaceState = 6,
        CurrentConnection = 7
    }

    /// <summary>
    /// DOT11_SSID; ToString gives the SSID text.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Dot11Ssid
    {
        public uint SSIDLength;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] SSID;

        public override string ToString()
        {
            return SSID == null ? string.Empty : Encoding.UTF8.GetString(SSID, 0, (int)Math.Min(SSIDLength, (uint)SSID.Length));
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WlanInterfaceInfo
    {
        public Guid InterfaceGuid;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string InterfaceDescription;

        public WlanInterfaceState isState;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WlanAvailableNetwork
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string profileName;

        public Dot11Ssid dot11Ssid;

        public Dot11BssType dot11BssType;

        public uint numberOfBssids;

        public bool networkConnectable;

        public uint wlanNotConnectableReason;

        private uint numberOfPhyTypes;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        private int[] dot11PhyTypes;

        public bool morePhyTypes;

        public uint wlanSignalQuality;

        public bool securityEnabled;

        public int dot11DefaultAuthAlgorithm;

        public int dot11DefaultCipherAlgorithm;

        public uint flags;

        private uint reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WlanAssociationAttributes
    {
        public Dot11Ssid dot11Ssid;

        public Dot11BssType dot11BssType;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] dot11Bssid;

        public int dot11PhyType;

        public uint dot11PhyIndex;

        public uint wlanSignalQuality;

        public uint rxRate;

        public uint txRate;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WlanSecurityAttributes
    {
        public bool securityEnabled;

        public bool oneXEnabled;

        public int dot11AuthAlgorithm;

        public int dot11CipherAlgorithm;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WlanConnectionAttributes
    {
        public WlanInterfaceState isState;

        public WlanConnectionMode wlanConnectionMode;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string profileName;

        public WlanAssociationAttributes wlanAssociationAttributes;

        public WlanSecurityAttributes wlanSecurityAttributes;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WlanConnectionParameters
    {
        public WlanConnectionMode wlanConnectionMode;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string profile;

        public IntPtr dot11SsidPtr;

        public IntPtr desiredBssidListPtr;

        public Dot11BssType dot11BssType;

        public WlanConnectionFlags flags;
    }
}
