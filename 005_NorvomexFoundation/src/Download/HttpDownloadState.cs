/*
 * Holds the state that one HTTP download passes between its callbacks: the local target, the temp
 * file being appended to, the request, the response, the source stream, the destination writer and
 * a reusable read buffer, plus cancel and retry flags.
 */
#region Using Directives

using System;
using System.IO;
using System.Net;
using Norvomex.Foundation.Core;

#endregion

namespace Norvomex.Foundation.Download
{
    public class HttpDownloadState
    {
        public const string TempFileExtension = "download";
        /// <summary>
        /// 64 KiB. The read buffer has this size, and the downloader queues data in chunks of at
        /// most this size.
        /// </summary>
        public const int BlockSize = 64 * 1024;

        /// <summary>
        /// Data goes to the target path plus ".download". If that file already exists, its length
        /// is recorded as bytes already transferred, so the appending writer resumes after it.
        /// </summary>
        public HttpDownloadState(CoreFileInfo fileinfo)
        {
            if (fileinfo == null)
            {
                throw new ArgumentNullException("fileinfo");
            }

            Buffer = new byte[BlockSize];
            FileInfo = fileinfo;
            LocalFile = fileinfo.FileInfo;
            TempFile = string.Format("{0}.{1}", LocalFile.FullName, TempFileExtension);

            if (File.Exists(TempFile))
            {
                var tmpFile = new FileInfo(TempFile);
                fileinfo.BytesTransferred = FileInfo.BytesTransferred= tmpFile.Length;
            }
        }
        public CoreFileInfo FileInfo { get; private set; }
        public FileInfo LocalFile { get; private set; }
        public string TempFile { get; set; }
        public HttpWebRequest Request { get; set; }
        public HttpWebResponse Response { get; set; }
        public Stream SourceStream { get; set; }
        public BinaryWriter DestinationWriter { get; set; }
        public byte[] Buffer { get; private set; }
        public bool IsCanceled { get; set; }
        public int Retry { get; set; }
    }
}
