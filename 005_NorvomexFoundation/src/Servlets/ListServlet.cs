/*
 * Answers /list requests from the connected target device with a JSON description of one folder,
 * holding its subfolders and its files. ProcessRequest builds a single root message from
 * GetFoldersContents and GetFilesContents. These resolve the path through GetSearhcingDirectory,
 * so they accept a real directory or the keywords photos and musics, and for folders also drivers
 * and favorites. Hidden, system and similar entries are filtered out, and empty listings other
 * than drivers are sent as null rather than as empty lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.WindowsAPICodePack.Shell;

using Norvomex.Foundation.Channels.UnsecureProtocol;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.HttpServer;

namespace Norvomex.Foundation.Servlets
{
    internal class ListServlet : HttpServlet
    {
        internal override string Path
        {
            get { return "/list"; }
        }

        internal CoreContext Context { get; set; }

        internal override void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            // With no Context, or a caller whose address differs from the target device's current
            // endpoint, the method returns without setting a status or marking the context
            // handled.
            if (Context == null)
            {
                return;
            }

            if (!context.Request.RemoteEndPoint.Address.Equals(this.Context.TargetDevice.CurrentEndPoint.EndPoint.Address))
            {
                return;
            }

            // The path also serves as the root entry's ID, FilePath and Name.
            var queries = context.Request.QueryString;
            string type = queries["type"];
            string path = queries["path"];
            // GetDirectories and GetFiles are lazy LINQ queries, so file system errors such as
            // access denied surface while the lists are built here and become a 500.
            try
            {
                RemoveViewMessage messageFolder = new RemoveViewMessage()
                {
                    MessageFolders = GetFoldersContents(path),
                    MessageFiles = GetFilesContents(path),
                    FilePath = path,
                    HasThumbnail = false,
                    ID = path,
                    IsLoaded = true,
                    IsRoot = true,
                    IsVolume = false,
                    Name = path,
                    Type = "file",
                    Version = string.Empty
                };

                string text = messageFolder.ToJson();

                // Content-Length is the UTF-8 byte count, not the string length. The stream is
                // rewound after writing so the body is read from the start.
                byte[] textBytes = System.Text.Encoding.UTF8.GetBytes(text);

                response.ContentLength64 = textBytes.Length;
                response.StatusCode = 200;

                response.OutputStream.Write(textBytes, 0, textBytes.Length);
                response.OutputStream.Position = 0;
            }
            catch
            {
                response.StatusCode = 500;
            }

            context.IsHandled = true;
            context.Handler = this;
        }

        /// <summary>
        /// Returns the visible top-level files of the resolved directories, sorted by name. It
        /// gives null for an empty path, an unknown keyword or no remaining file, and LastTime is
        /// the last access time as a Windows file time.
        /// </summary>
        internal List<RemoteViewMessageFile> GetFilesContents(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            var files = this.GetFiles(path);
            if (files == null)
            {
                return null;
            }

            // Any entry carrying one of these attributes is dropped: a Hidden plus Archive file is
            // excluded, while a plain Archive file is kept.
            files = files.Where(dir => (dir.Attributes & (FileAttributes.Hidden
                                                                | FileAttributes.System
                                                                | FileAttributes.Device
                                                                | FileAttributes.Temporary
                                                                | FileAttributes.SparseFile
                                                                | FileAttributes.Encrypted
                                                                | FileAttributes.IntegrityStream
                                                                | FileAttributes.NoScrubData)) == 0);

            List<RemoteViewMessageFile> viewFiles = files.Select(fi => new RemoteViewMessageFile()
            {
                FilePath = fi.FullName,
                FileSize = fi.Length,
                HasThumbnail = false,
                LastTime = fi.LastAccessTime.ToFileTime(),
                ID = fi.FullName,
                Name = fi.Name,
                RawFileName = fi.Name,
                Type = "file",
                Version = string.Empty
            }).ToList();

            return (viewFiles.Count > 0) ? viewFiles : null;
        }

        /// <summary>
        /// drivers lists the ready drives and returns the list even when it is empty. favorites
        /// lists shortcut targets from the Links folder. Any other value lists the visible
        /// subfolders of the resolved directories.
        /// </summary>
        internal List<RemoteViewMessageFolder> GetFoldersContents(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            List<RemoteViewMessageFolder> viewFolders = new List<RemoteViewMessageFolder>();

            if ("drivers" == path)
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (!drive.IsReady)
                    {
                        continue;
                    }

                    // The name shows the volume label with the drive letter: label Data on D:\
                    // gives Data(D:), and no label gives Drive(D:).
                    RemoteViewMessageFolder folder = new RemoteViewMessageFolder()
                    {
                        FilePath = drive.Name,
                        HasThumbnail = false,
                        ID = drive.Name,
                        IsLoaded = false,
                        IsRoot = false,
                        IsVolume = true,
                        Name = string.IsNullOrEmpty(drive.VolumeLabel) ? "Drive(" + drive.Name.TrimEnd('\\') + ")" : drive.VolumeLabel + "(" + drive.Name.TrimEnd('\\') + ")",
                        Type = "file",
                        Version = string.Empty
                    };

                    viewFolders.Add(folder);
                }

                return viewFolders;
            }

            if ("favorites" == path)
            {
                // Links is taken as a sibling of the Favorites folder. Each .lnk file there is
                // read through the Windows Script Host shell, and shortcuts without a target path
                // are skipped.
                string linksPath = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.Favorites)) + "\\Links";

                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();

                foreach (string linkFile in Directory.GetFiles(linksPath, "*.lnk"))
                {
                    IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(linkFile);

                    if (shortcut != null && !string.IsNullOrEmpty(shortcut.TargetPath))
                    {
                        RemoteViewMessageFolder folder = new RemoteViewMessageFolder()
                        {
                            FilePath = shortcut.TargetPath,
                            ID = shortcut.TargetPath,
                            Name = new DirectoryInfo(shortcut.TargetPath).Name,
                            Type = "file",
                            Version = string.Empty
                        };

                        viewFolders.Add(folder);
                    }
                }

                return (viewFolders.Count > 0) ? viewFolders : null;
            }

            var directories = this.GetDirectories(path);

            if (directories == null)
            {
                return null;

            }
            // Folders use the same attribute mask as files.
            directories = directories.Where(dir => (dir.Attributes & (FileAttributes.Hidden
                                                                | FileAttributes.System
                                                                | FileAttributes.Device
                                                                | FileAttributes.Temporary
                                                                | FileAttributes.SparseFile
                                                                | FileAttributes.Encrypted
                                                                | FileAttributes.IntegrityStream
                                                                | FileAttributes.NoScrubData)) == 0);

            viewFolders.AddRange(directories.Select(diSourceSubDir => new RemoteViewMessageFolder()
            {
                FilePath = diSourceSubDir.FullName,
                ID = diSourceSubDir.FullName,
                Name = diSourceSubDir.Name,
                Type = "file",
                Version = string.Empty
            }));

            return (viewFolders.Count > 0) ? viewFolders : null;
        }

        /// <summary>
        /// An existing directory is checked first, so a folder named photos relative to the working
        /// directory is listed instead of the keyword. On Windows 7, photos and musics map to the
        /// Pictures and Music libraries, which may span several folders. If the library lookup
        /// throws, or on other systems, they map to the single My Pictures or My Music folder, and
        /// any other value gives null.
        /// </summary>
        internal IEnumerable<DirectoryInfo> GetSearhcingDirectory(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            List<DirectoryInfo> paths = null;

            if (Directory.Exists(path))
            {
                paths = new List<DirectoryInfo>() { new DirectoryInfo(path) };
            }
            else
            {
                paths = new List<DirectoryInfo>();
                switch (path)
                {
                    case "photos":
                        if (OperatingSystemExtension.IsWindows7(Environment.OSVersion))
                        {
                            try
                            {
                                paths.AddRange(WindowsLibraryHelper.GetLibraryDirectories(KnownFolders.PicturesLibrary));
                            }
                            catch
                            {
                                paths.Add(new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)));
                            }
                        }
                        else
                        {
                            paths.Add(new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)));
                        }
                        break;
                    case "musics":
                        if (OperatingSystemExtension.IsWindows7(Environment.OSVersion))
                        {
                            try
                            {
                                paths.AddRange(WindowsLibraryHelper.GetLibraryDirectories(KnownFolders.MusicLibrary));
                            }
                            catch
                            {
                                paths.Add(new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic)));
                            }
                        }
                        else
                        {
                            paths.Add(new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic)));
                        }

                        break;
                    default:
                        return null;
                }
            }

            return paths;
        }

        /// <summary>
        /// Merges the direct subfolders of every source directory into one list ordered by name, so
        /// a library of two folders yields a single sorted listing.
        /// </summary>
        internal IEnumerable<DirectoryInfo> GetDirectories(string path)
        {
            IEnumerable<DirectoryInfo> source = this.GetSearhcingDirectory(path);

            if (source != null)
            {
                return source.SelectMany(d => d.GetDirectories("*.*", SearchOption.TopDirectoryOnly)).OrderBy(d => d.Name);
            }

            return null;
        }

        /// <summary>
        /// Works like GetDirectories, but for the direct files of each source directory.
        /// </summary>
        internal IEnumerable<FileInfo> GetFiles(string path)
        {
            IEnumerable<DirectoryInfo> source = this.GetSearhcingDirectory(path);

            if (source != null)
            {
                return source.SelectMany(d => d.GetFiles("*.*", SearchOption.TopDirectoryOnly)).OrderBy(d => d.Name);
            }

            return null;
        }
    }
}
