/*
 * Names the metrics events reported by the core as public string constants; each value equals its
 * constant's name, including WayOfConnection, which lacks the Token suffix the others carry.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Norvomex.Foundation.Core
{
	public class CoreMetricsTokens
	{
		public const string SendFileToken = "SendFileToken";
		public const string ReceiveFileToken = "ReceiveFileToken";
		public const string FeedBackStatisticsToken = "FeedBackStatisticsToken";
		public const string DiscoverDeviceToken = "DiscoverDeviceToken";
		public const string WayOfConnection = "WayOfConnection";
		public const string SendSessionToken = "SendSessionToken";
		public const string ReceiveSessionToken = "ReceiveSessionToken";
		public const string ConnectFailureToken = "ConnectFailureToken";
		public const string ConnectedPhoneToken = "ConnectedPhoneToken";
		public const string ConnectedPCToken = "ConnectedPCToken";
	}
}
