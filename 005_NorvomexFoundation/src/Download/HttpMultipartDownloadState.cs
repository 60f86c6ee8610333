/*
 * Downloads of one file are tracked here as fixed 64 MB byte ranges, and a partly joined temp file
 * can be resumed. The first part is written straight into the final temp file, and each later part
 * goes into its own numbered part file. Moving CurrentPartIndex points the inherited TempFile at
 * that part's file. The constructor builds the part count, then the part file names, then the
 * resume point, then the statuses, so parts before a resumed index start as Transferred.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Norvomex.Foundation.Core;

namespace Norvomex.Foundation.Download
{
    internal class HttpMultipartDownloadState : HttpDownloadState
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Part i covers bytes from i * 67,108,864 up to the next multiple, or up to the file's end
        /// for the last part.
        /// </summary>
        internal const long PartSize = 64L * 1024L * 1024L; // 64 MB
        private int currentPartIndex;

        internal HttpMultipartDownloadState(CoreFileInfo fileinfo)
            : base(fileinfo)
        {
            // A length of 0 would give PartCount 0, and Enumerable.Range(1, -1) in
            // InitializePartFiles would then throw.
            if (fileinfo.Length == 0)
                throw new ArgumentException("The length of file is 0.");

            // The base's TempFile name is kept here because CurrentPartIndex replaces TempFile
            // later.
            FinalTempFileName = TempFile;
            // Rounded up, so a length that is an exact multiple of PartSize has no empty last part.
            PartCount = Convert.ToInt32((fileinfo.Length + PartSize - 1)/PartSize);
            PartFiles = InitializePartFiles();

            // This must run after PartFiles is built, because the CurrentPartIndex setter reads
            // PartFiles. The statuses below depend on the index it sets.
            InitializeBreakPointInfo();

            PartStatus = InitializePartStatus(currentPartIndex);
        }

        private void InitializeBreakPointInfo()
        {
            currentPartIndex = 0;

            if (File.Exists(TempFile))
            {
                var tempFileInfo = new FileInfo(TempFile);

                // A length that is not a whole number of parts cannot be resumed. For example, 100
                // MB leaves 36 MB over, so progress is reset and the download restarts from part
                // 0.
                if (tempFileInfo.Length%PartSize != 0)
                {
                    FileInfo.BytesTransferred = 0;
                    File.Delete(TempFile);
                }
                else
                {
                    // A 128 MB temp file gives index 2, and TempFile becomes
                    // "<local>.part2.<ext>".
                    CurrentPartIndex = Convert.ToInt32(tempFileInfo.Length/PartSize);
                }

                // This file's loose part files are always removed, because only the joined temp
                // file counts as progress.
                DeletePartFiles();
            }
        }

        private void DeletePartFiles()
        {
            var directory = Path.GetDirectoryName(TempFile);

            if (directory == null)
                return;

            // Matches this file's names whose second-to-last dot segment is "part<number>". Other
            // ".download" files, also another file's parts, are left alone.
            foreach (var partDownload in new DirectoryInfo(directory).GetFiles(LocalFile.Name + ".part*.download"))
            {
                // For example, "a.jpg.part3.download" splits into a, jpg, part3 and download;
                // index 2 holds "part3", which parses to 3.
                var splitted = partDownload.Name.Split('.');
                var last = splitted.Length - 2;
                int partIndex;

                if (!splitted[last].StartsWith("part") || !int.TryParse(splitted[last].Substring("part".Length), out partIndex))
                    continue;

                // A failed delete is only logged, and the loop goes on to the next part file.
                try
                {
                    File.Delete(partDownload.FullName);
                    Logger.Trace("DeletePartFiles: Found part {0}, and was deleted.", partIndex);
                }
                catch
                {
                    Logger.Error("DeletePartFiles: Found part {0}, and deletion was unsuccessful.", partIndex);
                }
            }
        }

        /// <summary>
        /// The first `start` names are marked Transferred and the rest Pending. With start 2 and 4
        /// parts, that gives Transferred, Transferred, Pending, Pending.
        /// </summary>
        private Dictionary<string, CoreItemStatus> InitializePartStatus(int start)
        {
            var status = new Dictionary<string, CoreItemStatus>();

            foreach (var partFileName in PartFiles)
            {
                status.Add(partFileName, start > 0 ? CoreItemStatus.Transferred : CoreItemStatus.Pending);
                start--;
            }

            return status;
        }

        private List<string> InitializePartFiles()
        {
            // Index 0 is the final temp file itself, so part 0 needs no joining.
            var partFiles = new List<string> { FinalTempFileName };

            Func<int, string> selector = y => string.Format("{0}.part{1}.{2}",
                                                            LocalFile.FullName,
                                                            y,
                                                            TempFileExtension);

            // For 4 parts this adds part1 to part3; for 1 part it adds nothing.
            partFiles.AddRange(Enumerable.Range(1, PartCount - 1).Select(selector));

            return partFiles;
        }

        internal string FinalTempFileName { get; private set; }
        internal int PartCount { get; set; }
        /// <summary>
        /// PartFiles and PartStatus are built once in the constructor from PartCount.
        /// </summary>
        internal List<string> PartFiles { get; private set; }
        internal Dictionary<string, CoreItemStatus> PartStatus { get; private set; }

        /// <summary>
        /// This is true only when every part, including parts counted as done on resume, has status
        /// Transferred.
        /// </summary>
        internal bool AreAllPartsDownloaded
        {
            get
            {
                var statusList = PartStatus.Values.ToList();
                return statusList.TrueForAll(status => status == CoreItemStatus.Transferred);
            }
        }

        internal int CurrentPartIndex
        {
            get { return currentPartIndex; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value");

                currentPartIndex = value;
                // The inherited TempFile now names this part's file.
                TempFile = CurrentPartFile;
            }
        }

        internal bool IsCurrentPartLastOne
        {
            get { return CurrentPartIndex + 1 == PartCount; }
        }

        internal string CurrentPartFile
        {
            get { return PartFiles[CurrentPartIndex]; }
        }

        internal CoreItemStatus CurrentPartStatus
        {
            // Statuses are keyed by part file name, so the key follows CurrentPartIndex.
            get { return PartStatus[CurrentPartFile]; }
            set { PartStatus[CurrentPartFile] = value; }
        }
    }
}
