/*
 * Collects the string tokens that tag core messages, letting senders and receivers on a shared
 * message channel tell one kind of message from another. Each value must stay distinct, or
 * handlers for one kind would also receive the other.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Norvomex.Foundation.Core
{
	class CoreMessageTokens
	{
		internal const string BytesTransferredToken = "BytesTransferredToken";
		internal const string ItemStatusToken = "ItemStatusToken";
		internal const string ItemTransferRateToken = "ItemTransferRateToken";
		/// <summary>
		/// The value differs from the constant's name, so both sides must use this constant rather
		/// than a string built from the name; the same holds for RemoteViewRequestedToken.
		/// </summary>
		internal const string PeerRequestedToken = "PeerRequestToken";
		internal const string PeerResponsedToken = "PeerResponsedToken";
		internal const string PeerSecureRequestedToken = "PeerSecureRequestedToken";
		internal const string PeerSecureChallengedToken = "PeerSecureChallengedToken";
		internal const string PeerSecureVerifiedToken = "PeerSecureVerifiedToken";
		internal const string PeerSecureCanceledToken = "PeerSecureCanceledToken";
		internal const string RemoteViewRequestedToken = "RemoteViewRequestToken";
		internal const string RemoteViewPhoneCancelToken = "RemoteViewPhoneCancelToken";
		internal const string BrowseImagesRequestedToken = "BrowseImagesRequestedToken";
		internal const string BrowseImagesIndexChangedToken = "BrowseImagesIndexChangedToken";
		internal const string ErrorToken = "ErrorToken";
		internal const string MetricsToken = "MetricsToken";

		internal const string RegisterOnLineToken = "RegisterOnLineToken";
		internal const string CryptoAcceptDirectly = "CryptoAcceptDirectly";

		internal const string RecoverCommandChannelToken = "RecoverCommandChannelToken";

		internal const string TCPListenerPortOccupiedToken = "TCPListenerPortOccupiedToken";
	}
}
