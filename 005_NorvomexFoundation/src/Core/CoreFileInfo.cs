/*
 * Represents one file in the transfer tree, judging its media kind from the MIME type of its name
 * and its downloaded state from the file on disk. Status settles once it reaches Transferred or
 * Canceled, and each change is passed up to the parent through ManagerParentStatus.
 */
using Norvomex.Foundation.HttpServer;
using System;
using System.IO;
using Norvomex.Foundation.Channels.UnsecureProtocol;
using GalaSoft.MvvmLight.Messaging;

namespace Norvomex.Foundation.Core
{
    public class CoreFileInfo : CoreItemInfo
    {
        public CoreFileInfo(string fullname, string id = null)
            : base(id)
        {
            if (string.IsNullOrEmpty(fullname))
            {
                throw new ArgumentNullException("fullname");
            }
            if (this.IsPathInvalid(fullname))
            {
                fullname = this.FixInvalidPath(fullname);
            }
            this.Type = CoreItemType.File;
            this.FullName = fullname;
            this.Name = Path.GetFileName(this.FullName);
        }

        public int Orientation { get; set; }

        public FileInfo FileInfo { get { return new FileInfo(this.FullName); } }

        public string SpecialFileID { get; set; }

        public CoreFileType FileType { get; set; }

        /// <summary>
        /// The MIME type comes from the name alone, so these three checks never open the file.
        /// </summary>
        public bool IsImage { get { return HttpMimeType.GetMimeType(this.Name).StartsWith("image"); } }

        public bool IsAudio { get { return HttpMimeType.GetMimeType(this.Name).StartsWith("audio"); } }

        public bool IsVideo { get { return HttpMimeType.GetMimeType(this.Name).StartsWith("video"); } }

        /// <summary>
        /// Reads the current size from disk on every call; FileInfo.Length throws if the file is
        /// missing.
        /// </summary>
        public override long ActualLength { get { return this.FileInfo.Length; } }

        private CoreItemStatus status;

        public override CoreItemStatus Status
        {
            get
            {
                return this.status;
            }
            set
            {
                if (this.status == value)
                {
                    return;
                }
                // A root file publishes the change only while it has not yet settled in
                // Transferred or Canceled.
                if (this.Parent == null && this.status != CoreItemStatus.Transferred && this.status != CoreItemStatus.Canceled)
                {
                    Messenger.Default.Send<PropertyChangedMessage<CoreItemStatus>>(new PropertyChangedMessage<CoreItemStatus>(this, this.status, value, "ItemStatus"), token: "ItemStatusToken");
                }
                // Transferred and Canceled are terminal: later values are ignored, though the
                // parent status check still runs.
                if (status != CoreItemStatus.Transferred && status != CoreItemStatus.Canceled)
                {
                    this.status = value;
                }
                this.ManagerParentStatus();
            }
        }

        public override bool IsDownloaded
        {
            get
            {
                // Downloaded means the file exists with the expected UTC write time and Length. A
                // match also marks the file Transferred and sets BytesTransferred to its real
                // size, which then flows up to the parent.
                var downloaded = this.Exists && this.FileInfo.LastWriteTimeUtc == this.LastWriteTime && this.FileInfo.Length == this.Length;
                if (downloaded)
                {
                    this.Status = CoreItemStatus.Transferred;
                    this.BytesTransferred = this.ActualLength;
                }
                return downloaded;
            }
        }

        public override bool Exists { get { return File.Exists(this.FullName); } }

        public DateTime LastWriteTime { get; set; }

        protected override bool IsPathInvalid(string path)
        {
            FileInfo file = null;
            try
            {
                file = new FileInfo(path);
            }
            catch (ArgumentException) { }
            catch (PathTooLongException) { }
            catch (NotSupportedException) { }
            return file == null;
        }
    }
}
