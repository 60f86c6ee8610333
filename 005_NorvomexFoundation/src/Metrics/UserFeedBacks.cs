/*
 * Sends user feedback to a relay endpoint as a URL-encoded form POST, adding device, OS, app and
 * UI-language details gathered at send time. Callers use the shared instance and call
 * PostFeedback, which encodes each value through FormValue and uploads the body with WebClient, so
 * the call blocks until the server replies or throws.
 */
using System;
using Norvomex.Foundation.Channels.UnsecureProtocol;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.Serialization.Json;
using GalaSoft.MvvmLight.Messaging;
using Norvomex.Foundation.Core;

namespace Norvomex.Foundation.Metrics
{
	public class UserFeedBacks
	{
		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
		
		private static UserFeedBacks instance;
		public static UserFeedBacks Instance
		{
			get
			{
				// Created on first access and reused on later accesses.
				return instance ?? (instance = new UserFeedBacks());
			}
		}
		
		private static string SUBDOMAIN_NAME = "feedbackportal";
		private static string API_KEY = "YOUR_API_KEY";
		private static string API_SECRET = "YOUR_API_SECRET";
		private static string SSO_KEY = "YOUR_SSO_KEY";
		private static string CALLBACK = "https://feedbackportal.example/oauth/request_token";
		
		private static string FEED_BACK_URL = "http://relay.example/relayserver/feedback";

		public void PostFeedback(string feedbackContent, string email = null)
		{
			// This presence message supplies the device ID, OS type, app ID, model and release
			// channel fields.
			PresenceMessage userDevice = new PresenceMessage(CoreDevice.Empty, true, PresenceStatus.RECEIVE);

			string postData = "device_id=" + FormValue(userDevice.DeviceID) + "&content=" + FormValue(feedbackContent) +
				"&os_type=" + FormValue(userDevice.OSType) +
				"&os_ver=" + FormValue(System.Environment.OSVersion.Version.ToString()) +
				"&app_id=" + FormValue(userDevice.AppID) +
				"&app_ver=" + FormValue(CoreLocalDevice.Instance.Version) +
				"&lang=" + FormValue(System.Threading.Thread.CurrentThread.CurrentUICulture.EnglishName) +
				"&device_model=" + FormValue(userDevice.DeviceModel) +
				"&release_channel=" + FormValue(userDevice.ReleaseChannel) +
				"&email=" + FormValue(email);

			byte[] postDataArray = Encoding.UTF8.GetBytes(postData);
			WebClient webClient = new WebClient();
			webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
			byte[] responseBytes = webClient.UploadData(FEED_BACK_URL, "POST", postDataArray);
			string responseString = Encoding.UTF8.GetString(responseBytes);

			return ;
		}

		private static string FormValue(object value)
		{
			// Null becomes an empty string before encoding, so a missing email is still sent as
			// "email=" with no value. Spaces become "+" and "&" becomes "%26", so "a b&c" is sent
			// as "a+b%26c".
			return WebUtility.UrlEncode(Convert.ToString(value)) ?? string.Empty;
		}
	}
}
