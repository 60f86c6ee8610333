namespace Norvomex.Foundation.Interface
{
    using System;
    using System.Collections.Generic;

    using Norvomex.Foundation.Core;

    /// <summary>
    /// Connecting to peers and sharing items with them.
    /// </summary>
    public interface ISharable
    {
        event Action<CoreContext> RemoteViewRequested;

        event Action<CoreContext> RemoteViewPhoneCanceled;

        event Action<CoreContext> PeerRequested;

        event Action<CoreContext> PeerResponsed;

        event Action<CoreContext> PeerSecureRequested;

        event Action<CoreContext> PeerSecureCanceled;

        event Action<CoreContext> PeerSecureChallenged;

        event Action<CoreItemInfo, long> ItemBytesTransferredChanged;

        event Action<CoreItemInfo, CoreItemStatus> ItemStatusChanged;

        event Action<CoreItemInfo, long> ItemTransferRateChanged;

        event Action<bool> BrowseImagesRequested;

        event Action<CoreContext, CoreFileInfo> BrowseImagesIndexChanged;

        event Action<int> TCPListenerPortOccupiedReported;

        bool IsPortOccupied { get; }

        int PortOccupied { get; }

        CoreContext Initialize(CoreDevice device);

        IAsyncResult BeginConnect(CoreContext context, AsyncCallback callback, object state);

        void CancelConnect(CoreContext context);

        void EndConnect(IAsyncResult asyncResult);

        IAsyncResult BeginSecureChallenge(CoreContext context, string unsecure, AsyncCallback callback, object state);

        void EndSecureChallenge(IAsyncResult asyncResult);

        IAsyncResult BeginSecureResponse(CoreContext context, string unsecure, AsyncCallback callback, object state);

        bool EndSecureResponse(IAsyncResult asyncResult);

        IAsyncResult BeginSecureCancel(CoreContext context, AsyncCallback callback, object state);

        void EndSecureCancel(IAsyncResult asyncResult);

        IAsyncResult BeginDisconnect(CoreContext context, AsyncCallback callback, object state);

        void EndDisconnect(IAsyncResult asyncResult);

        IAsyncResult BeginAccept(CoreContext context, AsyncCallback callback, object state);

        void EndAccept(IAsyncResult asyncResult);

        IAsyncResult BeginReject(CoreContext context, AsyncCallback callback, object state);

        void EndReject(IAsyncResult asyncResult);

        IAsyncResult BeginAllowRemoteView(CoreContext context, AsyncCallback callback, object state);

        void EndAllowRemoteView(IAsyncResult asyncResult);

        IAsyncResult BeginRejectRemoteView(CoreContext context, AsyncCallback callback, object state);

        void EndRejectRemoteView(IAsyncResult asyncResult);

        IAsyncResult BeginSend(CoreContext context, IEnumerable<CoreItemInfo> items, AsyncCallback callback, object state);

        void EndSend(IAsyncResult asyncResult);

        IAsyncResult BeginCancel(CoreContext context, CoreItemInfo item, AsyncCallback callback, object state);

        IAsyncResult BeginCancelRange(CoreContext context, IEnumerable<CoreItemInfo> items, AsyncCallback callback, object state);

        void EndCancel(IAsyncResult asyncResult);

        void StopPlayto();

        void Close();
    }
}
