/*
 * Reads local device details through a discovery COM library and caches them in one static field,
 * which the other methods fill on first use through GetLocalDeviceInfo. It then maps the device
 * type and formats descriptions of the wired and wireless adapters.
 */
namespace Norvomex.Foundation
{
	using EasyPlusDiscoveryComLib;
	using Norvomex.Common.Type;
	using Norvomex.Discovery.Adapter;
	using System;

	public static class NorvomexFoundationHelper
	{
		private static EPDeviceInfoCom epDeviceInfo;

		public static EPDeviceInfoCom GetLocalDeviceInfo()
		{
			// Refetches while DeviceID is null or empty, so a fill that yields no ID is retried on
			// the next call.
			if (string.IsNullOrEmpty(epDeviceInfo.DeviceID))
			{
				EPBaseDiscoveryCreator.GetLocalDeviceInfo(ref epDeviceInfo);
			}
			return epDeviceInfo;
		}

		public static DeviceType GetLocalDeviceType()
		{
			DeviceType notDefine;
			try
			{
				EPDeviceInfoCom localDeviceInfo = GetLocalDeviceInfo();
				// Any value not listed here, and any exception, gives NotDefine.
				switch (localDeviceInfo.DeviceType)
				{
					case EasyPlusDiscoveryComLib.EPDeviceType.DuoYun:
					{
						notDefine = DeviceType.DuoYun;
						return notDefine;
					}
					case EasyPlusDiscoveryComLib.EPDeviceType.Mobile:
					{
						notDefine = DeviceType.Mobile;
						return notDefine;
					}
					case EasyPlusDiscoveryComLib.EPDeviceType.Desktop:
					{
						notDefine = DeviceType.Desktop;
						return notDefine;
					}
					case EasyPlusDiscoveryComLib.EPDeviceType.Laptop:
					{
						notDefine = DeviceType.Laptop;
						return notDefine;
					}
					case EasyPlusDiscoveryComLib.EPDeviceType.NotDefine:
					{
						notDefine = DeviceType.NotDefine;
						return notDefine;
					}
				}
				notDefine = DeviceType.NotDefine;
			}
			catch (Exception)
			{
				notDefine =  DeviceType.NotDefine;
			}
			return notDefine;
		}

		public static void GetNetworkCardInfo(ref string WireCardInfo, ref string WirelessCardInfo)
		{
			try
			{
				// Called only to fill the field, which the next lines read directly.
				GetLocalDeviceInfo();
				string str = epDeviceInfo.ipMulticastInfo.lanAdapter.mfgName.Trim() + ";" + epDeviceInfo.ipMulticastInfo.lanAdapter.modelDesc.Trim() + ";" + epDeviceInfo.ipMulticastInfo.lanAdapter.driverVer.Trim();
				string str2 = epDeviceInfo.ipMulticastInfo.wifiAdapter.mfgName.Trim() + ";" + epDeviceInfo.ipMulticastInfo.wifiAdapter.modelDesc.Trim() + ";" + epDeviceInfo.ipMulticastInfo.wifiAdapter.driverVer.Trim();
				// ";;" means all three trimmed parts were empty, and the ref argument then keeps
				// its value; "Acme Net";"X 1";"2.0" becomes "Acme_Net;X_1;2.0".
				if (str != ";;")
				{
					WireCardInfo = str.Replace(" ", "_");
				}
				if (str2 != ";;")
				{
					WirelessCardInfo = str2.Replace(" ", "_");
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
