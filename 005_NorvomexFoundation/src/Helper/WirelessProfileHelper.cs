/*
 * Builds Windows WLAN profile XML for temporary connections, and switches the saved profiles of
 * visible networks on the local wireless adapter between automatic and manual connection mode.
 * SetNetworkConnectionManual reads each visible network's saved profile, rewrites its
 * connectionMode from auto to manual through ReplaceProfileXML, and records the changed names in a
 * shared static list. ResetNetworkConnectionAuto later walks that list, switches the same profiles
 * back to auto, and drops those that succeeded. The reset touches only names recorded by the
 * manual call, so the two must be called in that order. Profile XML is edited as plain text, not
 * parsed.
 */
using Norvomex.Foundation.Core;
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace Norvomex.Foundation.Helper
{
    internal class WirelessProfileHelper
    {
        #region Private Fields

        private const string _NodeLeftValue = "<connectionMode>";
        private const string _NodeRightValue = "</connectionMode>";
        private const string _AutoConnection = "auto";
        private const string _ManualConnection = "manual";
        /// <summary>
        /// Shared state between the two toggles, one list per process; a name stays here after a
        /// failed reset, so a later reset retries it.
        /// </summary>
        private static List<string> _ProfilesLst = new List<string>();

        #endregion Private Fields

        #region Internal Methods

        /// <summary>
        /// Returns a WPA2-Personal AES profile with the passphrase as unprotected key material; the
        /// SSID serves as both profile name and network name, and both values are escaped so
        /// characters such as &amp; or &lt; keep the XML well formed.
        /// </summary>
        internal static string GenerateTempProfile(string ssid, string passphrase)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<?xml version=\"1.0\" encoding=\"US-ASCII\"?>");
            builder.AppendLine("<WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">");
            builder.AppendLine(string.Format("    <name>{0}</name>", SecurityElement.Escape(ssid)));
            builder.AppendLine("    <SSIDConfig>");
            builder.AppendLine("        <SSID>");
            builder.AppendLine(string.Format("<name>{0}</name>", SecurityElement.Escape(ssid)));
            builder.AppendLine("        </SSID>");
            builder.AppendLine("    </SSIDConfig>");
            builder.AppendLine("    <connectionType>ESS</connectionType>");
            builder.AppendLine("    <connectionMode>manual</connectionMode>");
            builder.AppendLine("    <autoSwitch>false</autoSwitch>");
            builder.AppendLine("    <MSM>");
            builder.AppendLine("        <security>");
            builder.AppendLine("            <authEncryption>");
            builder.AppendLine("                <authentication>WPA2PSK</authentication>");
            builder.AppendLine("                <encryption>AES</encryption>");
            builder.AppendLine("                <useOneX>false</useOneX>");
            builder.AppendLine("            </authEncryption>");
            builder.AppendLine("            <sharedKey>");
            builder.AppendLine("                <keyType>passPhrase</keyType>");
            builder.AppendLine("                <protected>false</protected>");
            builder.AppendLine(string.Format("                <keyMaterial>{0}</keyMaterial>", SecurityElement.Escape(passphrase)));
            builder.AppendLine("            </sharedKey>");
            builder.AppendLine("        </security>");
            builder.AppendLine("    </MSM>");
            builder.AppendLine("</WLANProfile>");
            return builder.ToString();
        }

        /// <summary>
        /// Same layout as GenerateTempProfile but with open authentication, no encryption and no
        /// sharedKey section.
        /// </summary>
        internal static string GenerateTempPhoneHotportProfile(string ssid, string passphrase)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<?xml version=\"1.0\" encoding=\"US-ASCII\"?>");
            builder.AppendLine("<WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">");
            builder.AppendLine(string.Format("    <name>{0}</name>", SecurityElement.Escape(ssid)));
            builder.AppendLine("    <SSIDConfig>");
            builder.AppendLine("        <SSID>");
            builder.AppendLine(string.Format("<name>{0}</name>", SecurityElement.Escape(ssid)));
            builder.AppendLine("        </SSID>");
            builder.AppendLine("    </SSIDConfig>");
            builder.AppendLine("    <connectionType>ESS</connectionType>");
            builder.AppendLine("    <connectionMode>manual</connectionMode>");
            builder.AppendLine("    <autoSwitch>false</autoSwitch>");
            builder.AppendLine("    <MSM>");
            builder.AppendLine("        <security>");
            builder.AppendLine("            <authEncryption>");
            builder.AppendLine("                <authentication>open</authentication>");
            builder.AppendLine("                <encryption>none</encryption>");
            builder.AppendLine("                <useOneX>false</useOneX>");
            builder.AppendLine("            </authEncryption>");
            builder.AppendLine("        </security>");
            builder.AppendLine("    </MSM>");
            builder.AppendLine("</WLANProfile>");
            return builder.ToString();
        }

        internal static void SetNetworkConnectionManual()
        {
            WlanClient.WlanInterface inte = CoreLocalDevice.Instance.WirelessAdapter;
            // Networks without a saved profile report an empty profileName and are skipped below.
            Wlan.WlanAvailableNetwork[] list = inte.GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags.IncludeAllAdhocProfiles);
            // Cleared on each call, so only profiles switched by the latest call are remembered.
            _ProfilesLst.Clear();
            foreach (Wlan.WlanAvailableNetwork network in list)
            {
                if (!string.IsNullOrEmpty(network.profileName))
                {
                    string xml = inte.GetProfileXml(network.profileName);
                    // A profile is recorded only if its XML held the exact auto node and the
                    // adapter accepted the rewritten profile.
                    if (!string.IsNullOrEmpty(xml) && ReplaceProfileXML(xml, _AutoConnection, _ManualConnection))
                    {
                        _ProfilesLst.Add(network.profileName);
                    }
                }
            }
        }

        internal static void ResetNetworkConnectionAuto()
        {
            WlanClient.WlanInterface inte = CoreLocalDevice.Instance.WirelessAdapter;
            // Successes are removed after the loop because removing from _ProfilesLst while
            // enumerating it would throw InvalidOperationException.
            List<string> completedList = new List<string>();
            foreach (string profle in _ProfilesLst)
            {
                if (!string.IsNullOrEmpty(profle))
                {
                    string xml = inte.GetProfileXml(profle);
                    if (!string.IsNullOrEmpty(xml) && ReplaceProfileXML(xml, _ManualConnection, _AutoConnection))
                    {
                        completedList.Add(profle);
                    }
                }
            }
            foreach (string complet in completedList)
            {
                _ProfilesLst.Remove(complet);
            }
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Returns true only if the exact text, for example
        /// "&lt;connectionMode&gt;auto&lt;/connectionMode&gt;", is found and the adapter stores the
        /// edited XML; a tag with extra spaces or attributes never matches. Replace changes every
        /// occurrence, so "auto" becomes "&lt;connectionMode&gt;manual&lt;/connectionMode&gt;"
        /// throughout.
        /// </summary>
        private static bool ReplaceProfileXML(string profileXML, string oldValue, string newValue)
        {
            bool isSuccessful = false;
            if (!string.IsNullOrEmpty(profileXML) && profileXML.IndexOf(_NodeLeftValue + oldValue + _NodeRightValue) > 0)
            {
                WlanClient.WlanInterface inter = CoreLocalDevice.Instance.WirelessAdapter;
                string newXML = profileXML.Replace(_NodeLeftValue + oldValue + _NodeRightValue, _NodeLeftValue + newValue + _NodeRightValue);

                // The profile is saved for all users, overwriting the existing one of the same
                // name; a return of 0 counts as success and anything else leaves the result false.
                if (inter.SetProfile(Wlan.WlanProfileFlags.AllUser, newXML, true) == 0)
                {
                    isSuccessful = true;
                }
            }
            return isSuccessful;
        }

        #endregion Private Methods
    }
}
