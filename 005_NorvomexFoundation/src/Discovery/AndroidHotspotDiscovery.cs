/*
 * Periodically looks for a Wi-Fi network whose SSID matches TargetSearchHotspot and raises
 * HotspotConnected once that connection has a usable IPv4 address. Search starts a timer that
 * scans every wireless interface; on a case-insensitive SSID match it subscribes to address
 * changes and asks the interface to connect. Each address change checks the interface's IPv4
 * address and, if usable, reports a device with a fixed endpoint. StopSearch halts the timer and
 * drops the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.Helper.Wlan;
using System.Timers;
using Norvomex.Foundation.Core;

namespace Norvomex.Foundation.Discovery
{
	public class AndroidHotspotDiscovery
	{
		public event Action<CoreDevice> HotspotConnected;

		private Timer timer_scanhotspot = null;
		private WlanClient wlanclient;
		private NetworkAddressChangedEventHandler addresschangedhandler = null;

		public AndroidHotspotDiscovery ()
		{
			// Fires every 10000 ms until stopped.
			timer_scanhotspot = new Timer (10000);
			timer_scanhotspot.Elapsed += (sender, args) =>{
				ScanAndroidHotspot();
			};

			wlanclient = new WlanClient ();
		}

		public string	TargetSearchHotspot { get; set; }

		private void ScanAndroidHotspot()
		{
			// With no target name the tick does nothing, though the timer keeps running.
			if (string.IsNullOrEmpty (TargetSearchHotspot))
				return;

			foreach (var wlaninterface in wlanclient.Interfaces) {
				var availnetworks = wlaninterface.GetAvailableNetworkList(WlanGetAvailableNetworkFlags.IncludeAllAdhocProfiles);
				foreach (WlanAvailableNetwork network in availnetworks) {
					Dot11Ssid ssid = network.dot11Ssid;
					string s = ssid.ToString ();
					if (string.Compare (s, TargetSearchHotspot, true) == 0){
						// Only one handler is kept, so a later match on another interface or tick
						// replaces the earlier subscription.
						if (addresschangedhandler != null)
							NetworkChange.NetworkAddressChanged -= addresschangedhandler;
						addresschangedhandler = (sender, args) =>{
							HotspotAddressChanged (this, wlaninterface);
						};
						NetworkChange.NetworkAddressChanged += addresschangedhandler;
						wlaninterface.Connect (WlanConnectionMode.Auto, network.dot11BssType, ssid, WlanConnectionFlags.AdhocJoinOnly);
					}
				}
			}
		}

		private void HotspotAddressChanged (AndroidHotspotDiscovery discovery, WlanClient.WlanInterface wlaninterface)
		{
			var prop = wlaninterface.NetworkInterface.GetIPProperties ();
			IPAddress addr = null;
			// Only the first IPv4 unicast address is considered.
			foreach (var uip in prop.UnicastAddresses.Where (a=>a.Address.AddressFamily == AddressFamily.InterNetwork)){
				addr = uip.Address;
				break;
			}

			// A missing address, or one starting with "169" such as a self-assigned 169.254.x.x,
			// counts as not connected yet, so the next change event is awaited.
			if (addr == null || addr.ToString().StartsWith("169"))
				return;

			//now create hotspot device that actually is android device

			if (discovery.HotspotConnected != null) {
				// The endpoint is a fixed address; the address read above serves only as a
				// readiness check.
				var device = new CoreDevice () {
					Avatar = CoreAvatar.ID_UNKNOWN,
					Status = CoreDeviceStatus.Online,
					EndPoints = new List<CoreEndPoint>(){ new CoreEndPoint("192.168.43.1")},
					CurrentEndPoint = new CoreEndPoint("192.168.43.1")
				};

				discovery.HotspotConnected (device);
			}

		}



		public void Search()
		{
			timer_scanhotspot.Start ();
		}

		public void StopSearch()
		{
			timer_scanhotspot.Stop ();
			if (addresschangedhandler != null) {
				NetworkChange.NetworkAddressChanged -= addresschangedhandler;
				addresschangedhandler = null;
			}
		}

		public void Reset()
		{
			timer_scanhotspot.Stop ();
			// Stopping before starting restarts the full 10 s countdown.
			timer_scanhotspot.Start ();
		}
	}
}
