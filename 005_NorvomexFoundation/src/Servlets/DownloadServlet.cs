/*
 * Serves files and image thumbnails from outgoing transfer sessions over HTTP at /download. It
 * also keeps each file's transfer status, timing and metrics in step with what the HTTP response
 * reports. ProcessRequest checks the caller against the connected target device and resolves the
 * requested CoreFileInfo through GetFileInfo. It then either streams the raw file, whole or as one
 * byte range, or renders a PNG thumbnail. ServeFile writes no bytes itself: it gives the response
 * a file stream and attaches callbacks that the response raises while sending, and those callbacks
 * drive the Began/Ended helpers, metric reporting and removal of finished sessions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;

using NLog;

using Norvomex.Foundation.Core;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.HttpServer;
using Norvomex.Foundation.Metrics;
using System.Drawing.Imaging;
using Norvomex.Foundation.Security;
using Norvomex.Foundation.Channels.SecureProtocol;
using Norvomex.Foundation.IO;

namespace Norvomex.Foundation.Servlets
{
    internal class DownloadServlet : HttpServlet
    {
        /// <summary>
        /// Thumbnail edge lengths, each passed as both width and height: 256 for kind 1, 32 for
        /// kind 3, and 96 for the default case and for a zero width or height in kind 2.
        /// </summary>
        internal const int SmallThumbnailSize = 32;
        internal const int MediumThumbnailSize = 96;
        internal const int LargeThumbnailSize = 256;

        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        internal override string Path
        {
            get { return "/download"; }
        }

        internal CoreContext Context { get; set; }

        /// <summary>
        /// Status codes: 403 when the caller fails IsSecure or the file is missing or Canceled. 400
        /// for missing parameters, an unknown filetype or a bad thumbnail kind. 200, 206 or 416 for
        /// raw downloads, and 200 or 500 from thumbnails. Only requests that get past validation
        /// are marked handled at the end.
        /// </summary>
        internal override void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            if (!IsSecure(context))
            {
                Logger.Warn("ProcessRequest: The request was coming from an unknown source and handler returned Forbidden.");

                response.StatusCode = 403;

                return;
            }

            NameValueCollection queries = context.Request.QueryString;

            string metadataType = queries["metadatatype"];

            Logger.Trace("ProcessRequest: Metadata type: {0}", metadataType);

            string metadataID = queries["metadataid"];

            Logger.Trace("ProcessRequest: Metadata id: {0}", metadataID);

            // Lowercased so that filetype=RAW or Thumbnail still match the switch; a missing value
            // becomes empty and fails the check below.
            string fileType = (queries["filetype"] ?? string.Empty).ToLowerInvariant();

            Logger.Trace("ProcessRequest: File type: {0}", fileType);

            string position = queries["position"];

            Logger.Trace("ProcessRequest: Position: {0}", position);

            // metadataid is read again by GetFileInfo when the record turns out to be a directory.
            if (string.IsNullOrEmpty(metadataType) ||
                string.IsNullOrEmpty(metadataID) ||
                string.IsNullOrEmpty(fileType))
            {
                Logger.Warn("ProcessRequest: Either metadata type, metadata ID or file type is null or empty, and handler returned BadRequest.");

                response.StatusCode = 400;

                return;
            }

            CoreFileInfo fileInfo = GetFileInfo(queries);

            // A Canceled file is refused with the same 403 as a file that was not found.
            if (fileInfo == null || fileInfo.Status == CoreItemStatus.Canceled)
            {
                Logger.Warn("ProcessRequest: Either the target file was not found or its status is Canceled, and handler returned Forbidden.");

                response.StatusCode = 403;

                return;
            }

            long transferred;

            // position is a byte count across the whole session; files it fully covers are marked
            // Transferred before serving. A missing or non-numeric value is ignored.
            if (position != null && long.TryParse(position, out transferred))
            {
                ManageItemsStatusWith(fileInfo.Session, transferred);
            }

            switch (fileType)
            {
                case "raw":
                    {
                        string range = request.Headers.Get("Range");

                        // Without a Range header the whole file is sent with status 200, and its
                        // full length becomes the Content-Length.
                        if (range == null)
                        {
                            response.ContentLength64 = fileInfo.Length;

                            ServeFile(response, fileInfo);

                            response.StatusCode = 200;

                            break;
                        }

                        HttpRange httpRange;

                        // An unparsable or empty range gets 416 with no body. Otherwise the range
                        // is resolved against the file length and advertised through Accept-Ranges
                        // and Content-Range, and the stream starts at the range's Begin offset
                        // with status 206.
                        if (HttpRange.TryParse(range, out httpRange) && !HttpRange.IsEmpty(httpRange))
                        {
                            HttpRange httpResponseRange = HttpRange.GetResponseRangeBy(httpRange, fileInfo.Length);

                            Logger.Trace("ProcessRequest: Range: {0}", httpResponseRange);

                            response.Headers.Add(HttpResponseHeader.AcceptRanges, "bytes");

                            response.Headers.Add(HttpResponseHeader.ContentRange, httpResponseRange.GetContentRangeString(fileInfo.Length));

                            response.ContentLength64 = httpResponseRange.Length;

                            ServeFile(response, fileInfo, httpResponseRange.Begin);

                            response.StatusCode = 206;
                        }
                        else
                        {
                            response.StatusCode = 416;
                        }

                        break;
                    }
                case "thumbnail":
                    {
                        string kind = queries["kind"];

                        // A non-image file or a missing kind falls back to the medium square
                        // thumbnail rather than an error.
                        if (fileInfo.IsImage && !string.IsNullOrEmpty(kind))
                        {
                            switch (kind)
                            {
                                case "1":
                                    ServeThumbnail(response, fileInfo, LargeThumbnailSize, LargeThumbnailSize);
                                    break;
                                case "2":
                                    {
                                        int by;
                                        int cx;

                                        // Both width and height must parse as integers or the
                                        // request gets 400. A zero in either is replaced by 96, so
                                        // width=0&height=200 serves 96 by 200. The parsed width is
                                        // held in by and the height in cx.
                                        if (int.TryParse(queries["width"], out by) &&
                                            int.TryParse(queries["height"], out cx))
                                        {
                                            if (by == 0)
                                            {
                                                by = MediumThumbnailSize;
                                            }

                                            if (cx == 0)
                                            {
                                                cx = MediumThumbnailSize;
                                            }

                                            ServeThumbnail(response, fileInfo, by, cx);
                                        }
                                        else
                                        {
                                            response.StatusCode = 400;
                                        }

                                        break;
                                    }
                                case "3":
                                    ServeThumbnail(response, fileInfo, SmallThumbnailSize, SmallThumbnailSize);
                                    break;
                                default:
                                    response.StatusCode = 400;
                                    break;
                            }
                        }
                        else
                        {
                            ServeThumbnail(response, fileInfo, MediumThumbnailSize, MediumThumbnailSize);
                        }

                        break;
                    }
                default:
                    {
                        response.StatusCode = 400;

                        Logger.Warn("ProcessRequest: Unknown file type {0}.", fileType);

                        break;
                    }
            }

            // Set for every outcome of the switch, including 400 and 416, unlike the early returns
            // above.
            context.IsHandled = true;
            context.Handler = this;
        }

        /// <summary>
        /// True only when the remote address equals the address of the target device's current
        /// endpoint and the context is Connected. Any other host is refused, even while the device
        /// is connected.
        /// </summary>
        internal virtual bool IsSecure(HttpContext context)
        {
            IPAddress remote = context.Request.RemoteEndPoint.Address;
            IPAddress current = Context.TargetDevice.CurrentEndPoint.EndPoint.Address;

            return remote.Equals(current) && Context.Status == CoreContextStatus.Connected;
        }

        /// <summary>
        /// Takes the record ID from recordid, then collection_share_id, then msgid, using the first
        /// non-empty one. It finds the item in the outgoing sessions and scans that session's items
        /// with the same ID: a File item is returned as is, and a Directory yields its child
        /// matching the metadataid query. With several matches the last one wins; a null context,
        /// an unknown ID or an empty session gives null.
        /// </summary>
        internal virtual CoreFileInfo GetFileInfo(NameValueCollection queries)
        {
            if (Context == null)
            {
                return null;
            }

            string recordID = queries["recordid"];

            if (string.IsNullOrEmpty(recordID))
            {
                recordID = queries["collection_share_id"];
            }

            if (string.IsNullOrEmpty(recordID))
            {
                recordID = queries["msgid"];
            }

            CoreItemInfo itemInfo = Context.OutgoingSessions.GetItemByID(recordID);

            if (itemInfo == null)
            {
                return null;
            }

            CoreFileInfo result = null;

            CoreSession session = itemInfo.Session;

            if (session == null || session.ItemsCount == 0)
            {
                return null;
            }

            IEnumerable<CoreItemInfo> itemInfos = session.Items.Where(sendItem => sendItem.ID == recordID);

            foreach (CoreItemInfo item in itemInfos)
            {
                switch (item.Type)
                {
                    case CoreItemType.File:

                        result = item as CoreFileInfo;

                        break;
                    case CoreItemType.Directory:

                        CoreDirectoryInfo directory = item as CoreDirectoryInfo;

                        if (directory != null)
                        {
                            string metadataID = queries["metadataid"];

                            result = directory.GetChildByID(metadataID);
                        }

                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Sums file lengths in session order and marks as Transferred each leading file whose end
        /// falls at or before transferred. Example: files of 100, 200 and 300 bytes with
        /// transferred=300 give totals 100 and 300, so the first two are marked and the loop stops.
        /// With transferred=250 the loop stops at 300 &gt; 250 and marks only the first. Zero or a
        /// null session changes nothing.
        /// </summary>
        void ManageItemsStatusWith(CoreSession session, long transferred)
        {
            if (transferred == 0 || session == null)
            {
                return;
            }

            long value = 0;

            List<CoreFileInfo> fileInfos = new List<CoreFileInfo>();

            foreach (CoreFileInfo file in session.Files)
            {
                value += file.Length;

                if (value < transferred)
                {
                    fileInfos.Add(file);
                }
                else if (value == transferred)
                {
                    fileInfos.Add(file);

                    break;
                }
                else
                {
                    break;
                }
            }

            // BytesTransferred is set to the full length so that later comparisons with Length
            // treat these files as complete.
            fileInfos.ForEach(file =>
                              {
                                  file.BytesTransferred = file.Length;

                                  file.Status = CoreItemStatus.Transferred;
                              });
        }

        /// <summary>
        /// Renders the thumbnail as PNG straight into the response stream and rewinds it so the
        /// response is read from the start; Content-Length is taken from the stream length. Any
        /// failure, including a file that cannot be made into a bitmap, is logged and answered with
        /// 500.
        /// </summary>
        void ServeThumbnail(HttpResponse response, CoreFileInfo file, int width = MediumThumbnailSize, int height = MediumThumbnailSize)
        {
            try
            {
                ImageFormat imageFormat = ImageFormat.Png;

                using (var bitmap = ThumbnailHelper.GetThumbnailBitmap(file.FullName, width, height))
                {
                    bitmap.Save(response.OutputStream, imageFormat);

                    response.OutputStream.Position = 0;

                    response.ContentLength64 = response.OutputStream.Length;

                    response.ContentType = HttpMimeType.GetMimeType(imageFormat);

                    response.StatusCode = 200;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "ServeThumbnail: Caught unexpected exception.");

                response.StatusCode = 500;
            }
        }

        /// <summary>
        /// Replaces the response stream with a stream over the file, positions it at offset and
        /// attaches the callbacks the response raises while sending. Each callback does nothing
        /// once file.Context is null.
        /// </summary>
        void ServeFile(HttpResponse response, CoreFileInfo file, long offset = 0)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            file.ShareType = CoreShareType.Send;

            response.OutputStream = ManageOutputStream(file);

            // Only a seekable stream is moved to offset. BytesTransferred then starts at offset,
            // so a range beginning at 1000 that runs to the end of a 5000-byte file reaches 5000
            // when the rest is sent.
            if (response.OutputStream.CanSeek)
            {
                response.OutputStream.Seek(offset, System.IO.SeekOrigin.Begin);

                file.BytesTransferred = offset;
            }

            response.TransferBegan += r =>
                                      {
                                          if (file.Context == null)
                                          {
                                              return;
                                          }

                                          ManageTransferBegan(file, r);
                                      };

            // Adds each reported increment, so the end handlers can judge completion by
            // BytesTransferred reaching Length.
            response.ContentTransferredChanged = transferred =>
                                                 {
                                                     if (file.Context == null)
                                                     {
                                                         return;
                                                     }

                                                     file.BytesTransferred = file.BytesTransferred + transferred;
                                                 };

            // After status and metrics are updated, a session whose status lies past Transferring
            // in the enum's order is removed from the outgoing sessions.
            response.TransferEnded += (r) =>
                                      {
                                          if (file.Context == null)
                                          {
                                              return;
                                          }

                                          ManageTransferEnded(file, r);

                                          ManageSessionMetric(file);

                                          if (file.Session != null && file.Session.Status > CoreSessionStatus.Transferring)
                                          {
                                              file.Context.OutgoingSessions.Remove(file.Session);
                                          }
                                      };

            response.ContentType = HttpMimeType.GetMimeType(file.FullName);

            // Only an item with status None moves to Pending. A file already Transferring or
            // Transferred keeps its status, which the partial-content begin handler depends on.
            if (file.Status == CoreItemStatus.None)
            {
                file.Status = CoreItemStatus.Pending;
            }
        }

        /// <summary>
        /// A file outside any directory reports its own file metric. A file inside one reports the
        /// root directory, and only once that directory IsTransferred. The session metric follows
        /// when the session has passed Transferring, and exceptions are swallowed so that metric
        /// failures never reach the transfer callbacks.
        /// </summary>
        void ManageSessionMetric(CoreFileInfo file)
        {
            try
            {
                CoreDirectoryInfo directory = file.Root;

                if (directory == null)
                {
                    MetricsHandler.SendMetrics("SendFileToken", this, file);
                }
                else if (directory.IsTransferred)
                {
                    MetricsHandler.SendMetrics("SendFileToken", this, directory);
                }

                if (file.Session.Status > CoreSessionStatus.Transferring)
                {
                    MetricsHandler.SendMetrics("SendSessionToken", this, file.Session);
                }
            }
            catch { }
        }

        /// <summary>
        /// When there is no context or it is not secured, the file goes out through HugeFileStream.
        /// Otherwise it is wrapped in SecureStream with the context's SecurityInfo.
        /// </summary>
        System.IO.Stream ManageOutputStream(CoreFileInfo file)
        {
            if (file.Context == null || !file.Context.IsSecured)
            {
                return new HugeFileStream(System.IO.File.OpenRead(file.FullName));
            }
            else
            {
                return new SecureStream(System.IO.File.OpenRead(file.FullName), file.Context.SecurityInfo);
            }
        }

        /// <summary>
        /// The begin side picks its handler by the response's IsPartialContent flag, while the end
        /// side picks by status code 206.
        /// </summary>
        void ManageTransferBegan(CoreFileInfo file, HttpResponse response)
        {
            if (response.IsPartialContent)
            {
                ManagePartialContentTransferBegan(file);
            }
            else
            {
                ManageTransferBegan(file);
            }
        }

        /// <summary>
        /// A range request starts tracking only while the file is still Pending, so several range
        /// requests for one file do not reset its begin time.
        /// </summary>
        void ManagePartialContentTransferBegan(CoreFileInfo file)
        {

            if (file.Status == CoreItemStatus.Pending)
            {
                ManageTransferBegan(file);
            }
        }

        /// <summary>
        /// Marks the file Transferring with the current time, then walks up from its parent to the
        /// root, marking each Pending directory Transferring with the same timestamp. The transfer
        /// timer starts on the root when the file sits in a directory, and on the file otherwise.
        /// </summary>
        void ManageTransferBegan(CoreFileInfo file)
        {
            DateTime now = DateTime.Now;

            file.Status = CoreItemStatus.Transferring;

            file.TransferBeginTime = now;

            var parent = file.Parent;

            if (parent != null)
            {
                CoreDirectoryInfo root = file.Root;

                while (parent != root)
                {
                    if (parent.Status == CoreItemStatus.Pending)
                    {
                        parent.Status = CoreItemStatus.Transferring;

                        parent.TransferBeginTime = now;
                    }

                    parent = parent.Parent;
                }

                if (root.Status == CoreItemStatus.Pending)
                {
                    root.Status = CoreItemStatus.Transferring;

                    root.TransferBeginTime = now;

                    Logger.Trace("ManageTransferBegan: Status: {0}: {1}", root.Status, root);
                }

                TransferTimerHelper.InitTransferTimer(root);
            }
            else
            {
                TransferTimerHelper.InitTransferTimer(file);
            }

            Logger.Trace("ManageTransferBegan: Status: {0}: {1}", file.Status, file);
        }

        void ManageTransferEnded(CoreFileInfo file, HttpResponse response)
        {
            if (response.StatusCode == 206)
            {
                ManagePartialContentTransferEnded(file);
            }
            else
            {
                ManageTransferEnded(file);
            }
        }

        /// <summary>
        /// Completes the file only when BytesTransferred equals Length. It then stamps end times on
        /// ancestors that report IsTransferred and closes the root's timer once the root is done.
        /// An incomplete range leaves the status alone so that later ranges can continue, and the
        /// file's timer closes only if its status is no longer Transferring.
        /// </summary>
        void ManagePartialContentTransferEnded(CoreFileInfo file)
        {
            DateTime now = DateTime.Now;

            if (file.BytesTransferred == file.Length)
            {
                file.Status = CoreItemStatus.Transferred;

                Logger.Trace("ManageTransferEnded: Status: {0}: {1}", file.Status, file);

                file.TransferEndTime = now;

                TransferTimerHelper.CloseTransferTimer(file);

                CoreDirectoryInfo parent = file.Parent;

                if (parent != null)
                {
                    CoreDirectoryInfo root = file.Root;

                    while (parent != root)
                    {
                        if (parent.IsTransferred)
                        {
                            parent.TransferEndTime = now;
                        }

                        parent = parent.Parent;
                    }

                    if (root.IsTransferred)
                    {
                        root.TransferEndTime = now;

                        TransferTimerHelper.CloseTransferTimer(root);

                        Logger.Trace("ManageTransferBegan: Status: {0}: {1}", root.Status, root);
                    }
                }
            }
            else if (file.Context != null && file.Status != CoreItemStatus.Transferring)
            {
                TransferTimerHelper.CloseTransferTimer(file);
            }
        }

        /// <summary>
        /// A full response always ends the file: Transferred when all bytes were counted, otherwise
        /// Error unless it was already Canceled. The end time and timer close follow, then
        /// ancestors and the root are stamped as in the partial case.
        /// </summary>
        void ManageTransferEnded(CoreFileInfo file)
        {
            DateTime now = DateTime.Now;

            if (file.BytesTransferred == file.Length)
            {
                file.Status = CoreItemStatus.Transferred;
            }
            else if (file.Status != CoreItemStatus.Canceled)
            {
                file.Status = CoreItemStatus.Error;
            }

            Logger.Trace("ManageTransferEnded: Status: {0}: {1}", file.Status, file);

            file.TransferEndTime = now;

            TransferTimerHelper.CloseTransferTimer(file);

            CoreDirectoryInfo parent = file.Parent;

            if (parent != null)
            {
                CoreDirectoryInfo root = file.Root;

                while (parent != root)
                {
                    if (parent.IsTransferred)
                    {
                        parent.TransferEndTime = now;
                    }

                    parent = parent.Parent;
                }

                if (root.IsTransferred)
                {
                    root.TransferEndTime = now;

                    TransferTimerHelper.CloseTransferTimer(root);

                    Logger.Trace("ManageTransferBegan: Status: {0}: {1}", root.Status, root);
                }
            }
        }
    }
}
