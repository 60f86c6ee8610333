/*
 * Sends one app-action metric. It gathers user, time, locale, machine and channel details from
 * Settings and the registry, writes them as a flat XML request and posts it over HTTP.
 * SendAppActionData builds the document and PostRequest performs the POST. Both catch every
 * exception, log it at trace level and report false, so a metrics failure never reaches the
 * caller.
 */
using NLog;
using Microsoft.Win32;
using System;
using System.IO;
using System.Net;
using System.Text;
using Norvomex.Foundation.Helper;

namespace Norvomex.Foundation.Metrics
{
    public class MetricTestPoster
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly string MetricPostWebServer = "https://metrics.example";
        /// <summary>
        /// The post URL is the server, then this path, then the report suite, then "/6".
        /// </summary>
        private static readonly string MetricPostOuterContent = "/b/ss/";

        private const string REQUEST_METHOD = "POST";
        private const string REQUEST_CONTENT_TYPE = "text/xml; encoding='utf-8'";
        /// <summary>
        /// Timeout in milliseconds, 30 seconds, for getting both the request stream and the
        /// response.
        /// </summary>
        private const int REQUEST_TIMEOUT = 30000;

        /// <summary>
        /// Posts this SendAppActionData.
        /// </summary>
        public static bool SendAppActionData(string appName, string AppVersion, string reportSuite, string actionType)
        {
            bool result = false;
            try
            {
                StringBuilder sb = new StringBuilder();

                // Reading UserId may create a new ID and store it in the registry on first use.
                string userId = Settings.UserId;
                string now = Settings.GetDateTimeNow();
                string country, locale;
                Settings.GetCountryAndLocale(out country, out locale);
                string mtm, brand, subBrand, family;
                Settings.GetSystemInformation(out mtm, out brand, out subBrand, out family);

                string uriadd = MetricPostWebServer + MetricPostOuterContent + reportSuite + "/6";
                sb.AppendLine("<request>");
                sb.AppendLine("<events>event1</events>");

                sb.AppendFormat("<eVar20>{0}</eVar20>", actionType);

                string channel = string.Empty;
                try
                {
                    // The using covers the if below, so the key is closed after reading. A missing
                    // Channel value makes the cast yield null and Trim throw; the catch then
                    // leaves channel empty, and "Unknown" is reported.
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\NorvoMex Technologies\NorvoMex"))
                    if (key != null)
                    {
                        string channelValue = ((string)key.GetValue("Channel")).Trim();
                        if (!string.IsNullOrEmpty(channelValue))
                        {
                            channel = channelValue;
                        }
                    }
                }
                catch (Exception)
                {
                    // skip exception
                }

                if (string.IsNullOrEmpty(channel))
                {
                    sb.AppendLine("<eVar26>DirectReport_Unknown</eVar26>");
                }
                else
                {
                    string eVar26 = "<eVar26>DirectReport_" + channel + "</eVar26>";
                    sb.AppendLine(eVar26);
                }

                // The same user ID fills both visitorID and eVar1.
                sb.AppendFormat("<visitorID>{0}</visitorID>", userId);
                sb.AppendFormat("<eVar1>{0}</eVar1>", userId);
                sb.AppendLine("<eVar2>N</eVar2>");
                // Null arguments and null system values fall back to fixed defaults.
                sb.AppendFormat("<eVar3>{0}</eVar3>", appName ?? "NorvoMex");
                sb.AppendFormat("<eVar4>{0}</eVar4>", now);
                sb.AppendFormat("<eVar5>{0}</eVar5>", AppVersion ?? "unknown");
                sb.AppendFormat("<eVar6>{0}</eVar6>", now);
                sb.AppendFormat("<eVar8>{0}</eVar8>", mtm ?? "unknown");
                sb.AppendFormat("<eVar9>{0}</eVar9>", brand ?? "unknown");
                sb.AppendFormat("<eVar10>{0}</eVar10>", subBrand ?? "unknown");
                sb.AppendFormat("<eVar11>{0}</eVar11>", family ?? "unknown");
                sb.AppendFormat("<eVar12>{0}</eVar12>", Settings.GetOS());
                sb.AppendFormat("<eVar13>{0}</eVar13>", country ?? "unknown");
                sb.AppendFormat("<eVar14>{0}</eVar14>", locale ?? "unknown");
                sb.AppendFormat("<pageName>{0}</pageName>", appName ?? "NorvoMex");
                // The timestamp is taken in UTC, while eVar4 and eVar6 carry local time with its
                // offset.
                sb.AppendFormat("<timestamp>{0}</timestamp>", DateTime.UtcNow.ToString("MM/dd/yyyy HH:mm:ss tt"));
                sb.AppendFormat("<reportSuiteID>{0}</reportSuiteID>", reportSuite ?? "REPORT_SUITE_ID");
                sb.AppendLine("</request>");

                string xml = sb.ToString();

                // True only when the server answered 200 OK.
                result = PostRequest(new Uri(uriadd), xml);
            }
            catch (Exception ex)
            {
                Logger.Trace("SendAppActionData Exception: " + ex.Message);
            }

            return result;
        }

        private static bool PostRequest(Uri url, string xml)
        {
            var result = false;

            try
            {
                // A null URL or an empty body returns false without any network call.
                if (url != null && !string.IsNullOrEmpty(xml))
                {

                    byte[] buffer = Encoding.UTF8.GetBytes(xml);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    // ContentLength counts UTF-8 bytes, not characters, so non-ASCII values still
                    // match the body.
                    request.ContentLength = buffer.Length;
                    request.Method = REQUEST_METHOD;
                    request.ContentType = REQUEST_CONTENT_TYPE;
                    request.Timeout = REQUEST_TIMEOUT;
                    // Disables the Expect: 100-continue handshake so the body is sent at once.
                    request.ServicePoint.Expect100Continue = false;

                    using (Stream RequestStream = request.GetRequestStream())
                    {
                        RequestStream.Write(buffer, 0, buffer.Length);
                    }

                    // Error statuses make GetResponse throw a WebException, which is caught below;
                    // success codes other than 200 also yield false.
                    using (HttpWebResponse res = (HttpWebResponse)request.GetResponse())
                    {
                        result = res.StatusCode == HttpStatusCode.OK;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Trace("PostRequest Exception: " + ex.Message);
            }

            return result;
        }
    }
}
