// Stand-in for the EasyPlusDiscoveryComLib COM interop library (soft-AP and multicast discovery of
// the second-generation client), which is not available. Only the members Foundation's adapter
// stack calls: nothing is ever discovered or connected, and no callback is raised.
using System;

namespace EasyPlusDiscoveryComLib
{
    [Flags]
    public enum EPDiscoveryType
    {
        EP_DISCOVERY_SOFTAP_DATA_SHARING = 1,
        EP_DISCOVERY_IP_MULTICAST = 2,
        DT_WIFI_HOTSPOT = 4,
        DT_UDP = 8
    }

    public enum EPDiscoveryEnumCode
    {
        EP_OK = 0,
        REASON_REMOTE_REJECT
    }

    public enum EPDeviceStatus
    {
        DEVICE_FOUND,
        DEVICE_LOST,
        DEVICE_UPDATE
    }

    /// <summary>
    /// Numbered as the discovery adapter's DiscoveryStatus, which these values are cast to.
    /// </summary>
    public enum EPDiscoveryStatus
    {
        INIT_SUCCESS = 0,
        UNINIT_SUCCESS = 1,
        SERVICE_START_SUCCESS = 2,
        SERVICE_STOP_SUCCESS = 3,
        INIT_MESSAGE_SESSION_SUCCESS = 4,
        INIT_FAILED = 5,
        UNINIT_FAILED = 6,
        SERVICE_START_FAILED = 7,
        SERVICE_STOP_FAILED = 8,
        INIT_MESSAGE_SESSION_FAILED = 9,
        DISCOVERABLE = 10,
        UNDISCOVERABLE = 11,
        UNKNOWN_STATUS = 12
    }

    [Flags]
    public enum EPAppInfoMask
    {
        APPINFO_AVATARID = 1,
        APPINFO_FRINDLYNAME = 2,
        APPINFO_COMPATIBILITY_MODE = 4
    }

    public enum EPDeviceType
    {
        DuoYun,
        Mobile,
        Desktop,
        Laptop,
        NotDefine
    }

    public struct EPAdapterInfoCom
    {
        public string mfgName;
        public string modelDesc;
        public string driverVer;
        public string dnsSuffix;
    }

    public struct EPIpMulticastInfoCom
    {
        public EPAdapterInfoCom lanAdapter;
        public EPAdapterInfoCom wifiAdapter;
    }

    public struct EPDeviceInfoCom
    {
        public string DeviceID;
        public string DeviceName;
        public string ssid;
        public string OsType;
        public string DeviceModel;
        public EPDeviceType DeviceType;
        public EPIpMulticastInfoCom ipMulticastInfo;
    }

    public struct EPDiscoveryInfoCom
    {
        public string DeviceID;
        public string DeviceName;
        public string DeviceModel;
        public string OsType;
        public string OsVersion;
        public int avatarID;
        public EPDeviceType DeviceType;
        public EPDiscoveryType discoveryType;
    }

    public struct EPAppInfoCom
    {
        public string AppName;
        public string AppID;
        public string discoveryContent;
        public string EvritraID;
        public string friendlyName;
        public int avatarID;
        public int maskAppInfo;
        public int compatibilityModeOfSoftAP;
    }

    public struct ConnectionInfoCom
    {
        public string localIP;
        public string remoteIP;
        public EPDiscoveryType discoveryType;
    }

    public struct PreConnectionInfoCom
    {
        public string DeviceID;
        public string DeviceName;
    }

    public interface IEPDiscoveryListenerCom
    {
        void OnDeviceStatusChanged(EPDeviceStatus deviceStatus, string deviceId);
        void OnDiscoveryStatusChanged(EPDiscoveryStatus status, int customErrorCode);
        void OnMessageArrived(string fromDeviceId, string message);
        void OnRefreshDeviceList(int errorCode);
    }

    public interface IEPDeviceConnectListenerCom
    {
        void OnPreConnect(ref PreConnectionInfoCom preConnectInfo, out EPDiscoveryEnumCode status);
        void OnConnect(int errorCode, ref ConnectionInfoCom connectionInfo);
        void OnDisconnect(int errorCode, string deviceId);
        void OnPeerConnected(ref ConnectionInfoCom connectionInfo);
        void OnPeerDisconnected(ref ConnectionInfoCom connectionInfo);
    }

    public interface EPDeviceConnectorCom
    {
        void RegisterConnectListener(IEPDeviceConnectListenerCom listener);
        void Connect(string deviceId);
        void Disconnect(string deviceId);
    }

    public interface EPBaseDiscoveryCom
    {
        void Init(string appName, ref int value);
        void Uninit();
        void RegisterDiscoveryListener(IEPDiscoveryListenerCom listener);
        void SetAppInfo(ref EPAppInfoCom appInfo);
        void SetDiscoverable(bool discoverable);
        void StartDiscovery();
        void StopDiscovery();
        void RefreshDeviceList();
        void GetDiscoveryInfo(string deviceId, out Array infos, ref int count);
        EPDeviceConnectorCom GetConnector();
    }

    public interface EPBaseDeviceCom
    {
        int GetLocalDeviceInfo(out EPDeviceInfoCom deviceInfo);
        EPBaseDiscoveryCom GetDiscoveryObject(EPDiscoveryType type);
    }

    public class EPBaseDeviceComClass : EPBaseDeviceCom
    {
        public int GetLocalDeviceInfo(out EPDeviceInfoCom deviceInfo)
        {
            deviceInfo = new EPDeviceInfoCom { DeviceName = Environment.MachineName, DeviceType = EPDeviceType.NotDefine };
            return 0;
        }

        public EPBaseDiscoveryCom GetDiscoveryObject(EPDiscoveryType type)
        {
            return new EPBaseDiscoveryComClass();
        }
    }

    public class EPBaseDiscoveryComClass : EPBaseDiscoveryCom
    {
        public void Init(string appName, ref int value) { }
        public void Uninit() { }
        public void RegisterDiscoveryListener(IEPDiscoveryListenerCom listener) { }
        public void SetAppInfo(ref EPAppInfoCom appInfo) { }
        public void SetDiscoverable(bool discoverable) { }
        public void StartDiscovery() { }
        public void StopDiscovery() { }
        public void RefreshDeviceList() { }

        public void GetDiscoveryInfo(string deviceId, out Array infos, ref int count)
        {
            infos = new EPDiscoveryInfoCom[0];
            count = 0;
        }

        public EPDeviceConnectorCom GetConnector()
        {
            return null;
        }
    }
}
