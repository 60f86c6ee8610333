namespace Norvomex.Foundation.Helper
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Runtime.InteropServices;

    using Norvomex.Foundation.Helper.Wlan;
    using Norvomex.Foundation.Native;

    /// <summary>
    /// A client of the Windows WLAN service (wlanapi.dll). Building it throws where the service is
    /// absent.
    /// </summary>
    public class WlanClient
    {
        private readonly WlanHandle clientHandle;

        public WlanClient()
        {
            uint negotiatedVersion;
            ThrowOnError(NativeMethods.WlanOpenHandle(NativeMethods.WLAN_CLIENT_VERSION_VISTA, IntPtr.Zero, out negotiatedVersion, out clientHandle));
        }

        /// <summary>
        /// The wireless adapters, read anew on each call.
        /// </summary>
        public WlanInterface[] Interfaces
        {
            get
            {
                IntPtr list;
                ThrowOnError(NativeMethods.WlanEnumInterfaces(clientHandle, IntPtr.Zero, out list));
                try
                {
                    return ReadList<WlanInterfaceInfo>(list).Select(info => new WlanInterface(this, info)).ToArray();
                }
                finally
                {
                    NativeMethods.WlanFreeMemory(list);
                }
            }
        }

        private static void ThrowOnError(int code)
        {
            if (code != NativeMethods.ERROR_SUCCESS)
            {
                throw new Win32Exception(code);
            }
        }

        /// <summary>
        /// Reads a WLAN list: two DWORDs (count and index) followed by the items.
        /// </summary>
        private static T[] ReadList<T>(IntPtr list)
        {
            int count = Marshal.ReadInt32(list);
            int size = Marshal.SizeOf(typeof(T));
            var items = new T[count];
            for (int i = 0; i < count; i++)
            {
                items[i] = (T)Marshal.PtrToStructure(new IntPtr(list.ToInt64() + 8 + i * size), typeof(T));
            }
            return items;
        }

        /// <summary>
        /// One wireless adapter.
        /// </summary>
        public class WlanInterface
        {
            private readonly WlanClient client;
            private WlanInterfaceInfo info;

            internal WlanInterface(WlanClient client, WlanInterfaceInfo info)
            {
                this.client = client;
                this.info = info;
            }

            public Guid InterfaceGuid
            {
                get { return info.InterfaceGuid; }
            }

            public WlanInterfaceState InterfaceState
            {
                get
                {
                    IntPtr data = Query(WlanIntfOpcode.InterfaceState);
                    try
                    {
                        return (WlanInterfaceState)Marshal.ReadInt32(data);
                    }
                    finally
                    {
                        NativeMethods.WlanFreeMemory(data);
                    }
                }
            }

            /// <summary>
            /// The current connection; the query fails while the adapter is not connected.
            /// </summary>
            public WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    IntPtr data = Query(WlanIntfOpcode.CurrentConnection);
                    try
                    {
                        return (WlanConnectionAttributes)Marshal.PtrToStructure(data, typeof(WlanConnectionAttributes));
                    }
                    finally
                    {
                        NativeMethods.WlanFreeMemory(data);
                    }
                }
            }

            /// <summary>
            /// The .NET view of this adapter, or null.
            /// </summary>
            public NetworkInterface NetworkInterface
            {
                get
                {
                    return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(
                        adapter => string.Equals(adapter.Id, info.InterfaceGuid.ToString("B"), StringComparison.OrdinalIgnoreCase));
                }
            }

            public WlanAvailableNetwork[] GetAvailableNetworkList(WlanGetAvailableNetworkFlags flags)
            {
                IntPtr list;
                ThrowOnError(NativeMethods.WlanGetAvailableNetworkList(client.clientHandle, ref info.InterfaceGuid, flags, IntPtr.Zero, out list));
                try
                {
                    return ReadList<WlanAvailableNetwork>(list);
                }
                finally
                {
                    NativeMethods.WlanFreeMemory(list);
                }
            }

            public void Connect(WlanConnectionMode mode, Dot11BssType bssType, string profile)
            {
                var parameters = new WlanConnectionParameters { wlanConnectionMode = mode, profile = profile, dot11BssType = bssType };
                ThrowOnError(NativeMethods.WlanConnect(client.clientHandle, ref info.InterfaceGuid, ref parameters, IntPtr.Zero));
            }

            public void Connect(WlanConnectionMode mode, Dot11BssType bssType, Dot11Ssid ssid, WlanConnectionFlags flags)
            {
                IntPtr ssidPtr = Marshal.AllocHGlobal(Marshal.SizeOf(ssid));
                try
                {
                    Marshal.StructureToPtr(ssid, ssidPtr, false);
                    var parameters = new WlanConnectionParameters { wlanConnectionMode = mode, dot11SsidPtr = ssidPtr, dot11BssType = bssType, flags = flags };
                    ThrowOnError(NativeMethods.WlanConnect(client.clientHandle, ref info.InterfaceGuid, ref parameters, IntPtr.Zero));
                }
                finally
                {
                    Marshal.FreeHGlobal(ssidPtr);
                }
            }

            public string GetProfileXml(string profileName)
            {
                IntPtr xml;
                int access;
                var flags = WlanProfileFlags.AllUser;
                ThrowOnError(NativeMethods.WlanGetProfile(client.clientHandle, ref info.InterfaceGuid, profileName, IntPtr.Zero, out xml, ref flags, out access));
                try
                {
                    return Marshal.PtrToStringUni(xml);
                }
                finally
                {
                    NativeMethods.WlanFreeMemory(xml);
                }
            }

            /// <summary>
            /// Returns the reason code: 0 when the profile was stored.
            /// </summary>
            public int SetProfile(WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                int reason;
                ThrowOnError(NativeMethods.WlanSetProfile(client.clientHandle, ref info.InterfaceGuid, flags, profileXml, null, overwrite, IntPtr.Zero, out reason));
                return reason;
            }

            private IntPtr Query(WlanIntfOpcode opcode)
            {
                int size;
                IntPtr data;
                int valueType;
                ThrowOnError(NativeMethods.WlanQueryInterface(client.clientHandle, ref info.InterfaceGuid, opcode, IntPtr.Zero, out size, out data, out valueType));
                return data;
            }
        }
    }
}
