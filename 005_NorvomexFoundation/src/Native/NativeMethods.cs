using System;
using System.Runtime.InteropServices;
using Norvomex.Foundation.Helper.Wlan;

namespace Norvomex.Foundation.Native
{
    /// <summary>
    /// The wlanapi members behind WlanClient, and the user32/gdi32 members the client windows use.
    /// The handle is opened with WlanOpenHandle and freed with WlanFreeMemory (NativeMethods.Hotspot).
    /// </summary>
    public static partial class NativeMethods
    {
        private static int? wmShowme;

        /// <summary>
        /// The window message another instance sends to bring the running one to the front.
        /// </summary>
        public static int WmShowme
        {
            get { return (wmShowme ?? (wmShowme = RegisterWindowMessage("WM_SHOWME"))).Value; }
        }

        /// <summary>
        /// The window handle that posts a message to every top-level window.
        /// </summary>
        public static readonly IntPtr HwndBroadcast = new IntPtr(0xffff);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("wlanapi.dll")]
        public static extern int WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        public static extern int WlanEnumInterfaces(WlanHandle hClientHandle, IntPtr pReserved, out IntPtr ppInterfaceList);

        [DllImport("wlanapi.dll")]
        public static extern int WlanQueryInterface(WlanHandle hClientHandle, ref Guid pInterfaceGuid, WlanIntfOpcode opCode,
            IntPtr pReserved, out int pdwDataSize, out IntPtr ppData, out int pWlanOpcodeValueType);

        [DllImport("wlanapi.dll")]
        public static extern int WlanGetAvailableNetworkList(WlanHandle hClientHandle, ref Guid pInterfaceGuid,
            WlanGetAvailableNetworkFlags dwFlags, IntPtr pReserved, out IntPtr ppAvailableNetworkList);

        [DllImport("wlanapi.dll")]
        public static extern int WlanConnect(WlanHandle hClientHandle, ref Guid pInterfaceGuid,
            ref WlanConnectionParameters pConnectionParameters, IntPtr pReserved);

        [DllImport("wlanapi.dll", CharSet = CharSet.Unicode)]
        public static extern int WlanGetProfile(WlanHandle hClientHandle, ref Guid pInterfaceGuid, string strProfileName,
            IntPtr pReserved, out IntPtr pstrProfileXml, ref WlanProfileFlags pdwFlags, out int pdwGrantedAccess);

        [DllImport("wlanapi.dll", CharSet = CharSet.Unicode)]
        public static extern int WlanSetProfile(WlanHandle hClientHandle, ref Guid pInterfaceGuid, WlanProfileFlags dwFlags,
            string strProfileXml, string strAllUserProfileSecurity, bool bOverwrite, IntPtr pReserved, out int pdwReasonCode);
    }
}
