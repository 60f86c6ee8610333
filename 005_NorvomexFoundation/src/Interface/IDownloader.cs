namespace Norvomex.Foundation.Interface
{
    using System;

    using Norvomex.Foundation.Download;

    /// <summary>
    /// Fetches one item over HTTP, begun and ended as an asynchronous operation.
    /// </summary>
    public interface IDownloader
    {
        event Action<HttpDownloadState> DownloadStarted;

        event Action<HttpDownloadState, long> BytesDownloaded;

        event Action<HttpDownloadState> DownloadStopping;

        event Action<HttpDownloadState> DownloadFailed;

        event Action<HttpDownloadState> DownloadTimedOut;

        IAsyncResult AsyncResult { get; set; }

        void BeginDownload(Uri uri, object obj);

        void EndDownload(IAsyncResult asyncResult);

        void CancelDownload(IAsyncResult asyncResult);
    }
}
