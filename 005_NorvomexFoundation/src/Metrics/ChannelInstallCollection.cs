/*
 * Sends a one-off JSON description of the local device and app to a fixed command endpoint over
 * HTTP. PostData takes the device model, app id, device id and OS type from a PresenceMessage
 * built for an empty device, and adds the configured release channel, the OS version and the app
 * version. It posts the result as UTF-8 bytes with WebClient. The call blocks until the server
 * answers, and any failure, including an HTTP error status that WebClient raises as a
 * WebException, is swallowed, so callers get no result.
 */
using Norvomex.Foundation.Channels.UnsecureProtocol;
using Norvomex.Foundation.Core;
using System;
using System.Net;
using System.Text;

namespace Norvomex.Foundation.Metrics
{
    public class ChannelInstallCollection
    {
        private static string InstallCollectionURL = "http://relay.example/relayserver/1.0/cmds";
        public static void PostData()
        {
            try
            {
                PresenceMessage presence = new PresenceMessage(CoreDevice.Empty, true, PresenceStatus.RECEIVE);

                // The JSON is built by plain string concatenation, so each inserted value goes in
                // exactly as its string form reads. Manufacturer, screen size and dpi are fixed
                // placeholder values.
                string postData = @"{""support_cmd_types"": [""cmd_type_personal""],""exist_cmd_ids"": [""1"" ],";
                postData += @"""params"": {";
                postData += @"""device_model"": """ + presence.DeviceModel + @""",";
                postData += @"""device_category"": ""pc"",";
                postData += @"""os_ver"": """ + Environment.OSVersion.Version.ToString() + @""",";
                postData += @"""manufacturer"": """",";
                postData += @"""screen_width"": 0,";
                postData += @"""app_id"": """ + presence.AppID + @""",";
                postData += @"""device_id"": """ + presence.DeviceID + @""",";
                postData += @"""dpi"": 0,";
                postData += @"""release_channel"": """ + ConfigurationManager.CurrentConfiguration.Channel + @""",";
                postData += @"""lang"": ""zh"",";
                postData += @"""app_ver"": """ + CoreLocalDevice.Instance.Version + @""",";
                postData += @"""screen_height"": 0,";
                postData += @"""os_type"": """ + presence.OSType + @"""}}";

                byte[] btArray = Encoding.UTF8.GetBytes(postData);
                WebClient webClient = new WebClient();
                webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                byte[] responseArray = webClient.UploadData(InstallCollectionURL, "POST", btArray);
                string responseContent = Encoding.UTF8.GetString(responseArray);
            }
            catch (Exception ex)
            {

            }
        }
    }
}
