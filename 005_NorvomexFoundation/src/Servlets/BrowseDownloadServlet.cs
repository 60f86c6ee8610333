using System.Collections.Specialized;
using System.IO;

using GalaSoft.MvvmLight.Messaging;
using Microsoft.WindowsAPICodePack.Shell;
using Newtonsoft.Json;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Helpers;
using Norvomex.Foundation.HttpServer;
using Norvomex.Foundation.Managers;
using Norvomex.Foundation.Messages;
using Norvomex.Foundation.Storages;

namespace Norvomex.Foundation.Servlets {
    /// <summary>
    /// Serves a download of a local file named in the request, allowed only when remote viewing is
    /// on and the base check passes.
    /// </summary>
    internal class BrowseDownloadServlet : DownloadServlet {
        internal bool AllowRemoteView { get; set; }

        internal override bool IsSecure(HttpContext context) {
            return AllowRemoteView && base.IsSecure(context);
        }

        internal override CoreFileInfo GetFileInfo(NameValueCollection queries) {
            var msgid = queries["msgid"];
            var shareId = queries["collection_share_id"];
            var metadataid = queries["metadataid"];//待分享的文件、文件夹 路径
            CoreFileInfo shareFile = null;
            // The metadataid value is used directly as a file path; a missing file or a directory
            // returns null, otherwise the result carries the file's length and the Send share
            // type.
            if (File.Exists(metadataid))
            {
                shareFile = new CoreFileInfo(metadataid, null);
                shareFile.Length = shareFile.FileInfo.Length;
                shareFile.ShareType = CoreShareType.Send;
            }

            return shareFile;
        }
    }
}
