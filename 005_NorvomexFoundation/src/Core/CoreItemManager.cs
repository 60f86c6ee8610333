/*
 * Converts between the protocol's message types and CoreItemInfo trees, in both directions.
 * Incoming file, image and folder messages become file or directory nodes under a save location
 * grouped by device model and file type. Outgoing local files and folders become message content
 * that the receiving conversion can read back. Path parts taken from messages go through
 * CombineWithin, which refuses rooted or parent-directory parts, and type strings map to
 * CoreFileType with File as the fallback.
 */
using NLog;
using Norvomex.Foundation.Channels.UnsecureProtocol;
using Norvomex.Foundation.Helper;
using System;
using System.IO;
using System.Linq;

namespace Norvomex.Foundation.Core
{
    internal static class CoreItemManager
    {
        internal static CoreFileInfo ToCoreFileInfo(this FilesMessageContent content, CoreContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // Files land in SavePath, then a folder named after the device model, then one named
            // after the file type string; each part is checked by CombineWithin.
            string receivingpath = CombineWithin(CombineWithin(Config.SavePath, context.TargetDevice.Model), content.FileType);
            // App packages are named from the display Name plus the raw name's extension, so Name
            // "Maps" with RawFileName "x.apk" gives "Maps.apk"; other types keep the raw name.
            string filename = content.FileType == "app" ? content.Name + System.IO.Path.GetExtension(content.RawFileName) : content.RawFileName;

            // The message ID becomes the item ID, and Length and LastWriteTime hold the expected
            // values that IsDownloaded later compares against the disk.
            return new CoreFileInfo(CombineWithin(receivingpath, filename), content.ID)
            {
                Context = context,
                SpecialFileID = content.FileID,
                Length = content.Size,
                FileType = ToCoreFileType(content.FileType),
                RemoteLocalPath = content.Path,
                LastWriteTime = content.LastWriteTimeUtc
            };
        }

        internal static CoreRawImageFileInfo ToCoreImageFileInfo(this SaveContent content, CoreContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            // Uses the same layout as files, keyed on content.Type; the content ID also serves as
            // SpecialFileID, and no thumbnail is attached.
            return new CoreRawImageFileInfo(CombineWithin(CombineWithin(CombineWithin(Config.SavePath, context.TargetDevice.Model), content.Type), content.RawFileName), content.ID)
            {
                Context = context,
                SpecialFileID = content.ID,
                Length = content.Size,
                FileType = ToCoreFileType(content.Type),
                Orientation = content.Orientation,
                Thumbnail = null
            };
        }

        internal static CoreRawImageFileInfo ToCoreImageFileInfo(this PhotoItem item, CoreContext context, string targetDirectory)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (string.IsNullOrEmpty(targetDirectory))
            {
                throw new ArgumentNullException("targetDirectory");
            }
            // The thumbnail is placed under the configured thumbnails location by raw name, while
            // the full image goes under the given target directory.
            var coreThumbnailFileInfo = new CoreThumbnailFileInfo(CombineWithin(ConfigurationManager.ThumbnailsLocation, item.RawName), null)
            {
                Context = context,
                SpecialFileID = item.FileID,
                FileType = ToCoreFileType(item.FileType),
                Orientation = item.Orientation,
                Length = item.Size,
                LastWriteTime = item.LastWriteTime
            };
            // CoreThumbnailFileInfo.IsDownloaded only checks that the file exists and changes
            // nothing, so the Transferred status is set here; with no Parent, the setter may
            // publish this change.
            if (coreThumbnailFileInfo.IsDownloaded)
            {
                coreThumbnailFileInfo.Status = CoreItemStatus.Transferred;
            }

            return new CoreRawImageFileInfo(CombineWithin(targetDirectory, item.RawName), null)
            {
                Context = context,
                Length = item.Size,
                SpecialFileID = item.FileID,
                FileType = ToCoreFileType(item.FileType),
                Orientation = item.Orientation,
                Thumbnail = coreThumbnailFileInfo,
                LastWriteTime = item.LastWriteTime
            };
        }
        internal static CoreDirectoryInfo ToCoreDirectoryInfo(this FolderMessageContent content, CoreContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            string desktopName = System.IO.Path.GetFileName(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            // The root folder goes under SavePath, the device model and the last segment of the
            // user's Personal folder path, then the collection name. A non-null content.ID makes
            // the constructor start with an empty child list, so the adds below build the tree
            // without a disk scan.
            var coreDirectoryInfo = new CoreDirectoryInfo(CombineWithin(Path.Combine(CombineWithin(Config.SavePath, context.TargetDevice.Model), desktopName), content.Collection.Name), content.ID, true)
            {
                Context = context,
                Length = content.Collection.Size
            };

            // One file type, parsed from the collection, applies to every file in the tree.
            var type = ToCoreFileType(content.Collection.Type);
            var children = content.Collection.Items.Children;
            // A null child list returns the root with no entries.
            if (children == null)
            {
                return coreDirectoryInfo;
            }
            foreach (var item in children)
            {
                if (item.IsCollection)
                {
                    coreDirectoryInfo.Children.Add(item.ToCoreDirectoryInfo(context, coreDirectoryInfo, coreDirectoryInfo, type));
                    continue;
                }
                // Each file takes its remote Path as ID and its item name under the parent folder;
                // a missing LastWriteTime becomes DateTime.MinValue.
                coreDirectoryInfo.Children.Add(new CoreFileInfo(CombineWithin(coreDirectoryInfo.FullName, item.Name), item.Path)
                {
                    Context = context,
                    Parent = coreDirectoryInfo,
                    Root = coreDirectoryInfo,
                    FileType = type,
                    LastWriteTime = item.LastWriteTime ?? new DateTime()
                });
            }
            return coreDirectoryInfo;
        }
        /// <summary>
        /// Builds one nested folder recursively, passing the same root and file type down.
        /// </summary>
        private static CoreDirectoryInfo ToCoreDirectoryInfo(this ItemContent content, CoreContext context, CoreDirectoryInfo parent, CoreDirectoryInfo root, CoreFileType type)
        {
            // content.Path is the ID, so when it is not null the child list starts empty and is
            // filled from the message rather than from disk.
            var coreDirectoryInfo = new CoreDirectoryInfo(CombineWithin(parent.FullName, content.Name), content.Path, false)
            {
                Parent = parent,
                Root = root
            };
            if (content.Children == null)
            {
                return coreDirectoryInfo;
            }
            foreach (var item in content.Children)
            {
                if (item.IsCollection)
                {
                    coreDirectoryInfo.Children.Add(item.ToCoreDirectoryInfo(context, coreDirectoryInfo, root, type));
                    continue;
                }
                coreDirectoryInfo.Children.Add(new CoreFileInfo(CombineWithin(coreDirectoryInfo.FullName, item.Name), item.Path)
                {
                    Context = context,
                    Parent = coreDirectoryInfo,
                    Root = root,
                    FileType = type,
                    LastWriteTime = item.LastWriteTime ?? new DateTime()
                });
            }
            return coreDirectoryInfo;
        }

        /// <summary>
        /// Size, Version and LastWriteTimeUtc come from the file on disk at call time, not from the
        /// stored Length; the full path serves as both FileID and Path.
        /// </summary>
        internal static FilesMessageContent ToFilesMessageContent(this CoreFileInfo file, string sessionID, string senderName)
        {
            var fileInfo = file.FileInfo;

            // FileType is sent as the lowercased enum name, which ToCoreFileType on the receiving
            // side parses back without regard to case.
            return new FilesMessageContent
            {
                IsAutoOpen = false,
                FileName = "dumy",
                FileID = file.FullName,
                Path = file.FullName,
                Size = fileInfo.Length,
                HasItem = true,
                HasThumb = false,
                Name = file.Name,
                RawFileName = file.Name,
                Extension = file.Name,
                ID = file.ID,
                ItemType = CoreItemType.File,
                Subtype = "thumbnail",
                Url = "http: //dumy",
                Version = fileInfo.LastWriteTime.DateTimeToMilliseconds().ToString(),
                FileType = file.FileType.ToString().ToLower(),
                SessionID = sessionID,
                Sender = senderName,
                LastWriteTimeUtc = fileInfo.LastWriteTimeUtc,
                ReceiveDate = DateTime.Now,
                SentTimeUtc = DateTime.UtcNow,
            };
        }

        internal static FolderMessageContent ToFolderMessageContent(this CoreDirectoryInfo directory, string sessionID)
        {
            // Count is the recursive file count and Size is the stored Length. Items describes the
            // directory itself, so its Children are the folder's entries, matching the
            // Items.Children read in ToCoreDirectoryInfo.
            return new FolderMessageContent
            {
                ID = directory.ID,
                IsAutoOpen = false,
                SessionID = sessionID,
                ItemType = CoreItemType.Directory,
                SendDate = DateTime.Now,
                Collection = new FolderCollection
                {
                    Count = directory.FileCount,
                    FileID = directory.FullName,
                    HasThumb = false,
                    Name = directory.Name,
                    Path = directory.FullName,
                    Type = "file",
                    Version = "",
                    Size = directory.Length,
                    Items = directory.ToDirectoryItemContent()
                }
            };
        }

        /// <summary>
        /// Returns null when Type does not match the object's actual class. A directory's entries
        /// come from Children, which may scan the disk if no list was set.
        /// </summary>
        private static ItemContent ToDirectoryItemContent(this CoreItemInfo item)
        {
            switch (item.Type)
            {
                case CoreItemType.File:
                    var file = item as CoreFileInfo;
                    if (file != null)
                    {
                        return new ItemContent
                        {
                            IsCollection = false,
                            Name = file.Name,
                            Path = file.FullName,
                            LastWriteTime = file.FileInfo.LastWriteTimeUtc
                        };
                    }
                    break;
                case CoreItemType.Directory:
                    var directory = item as CoreDirectoryInfo;
                    if (directory != null)
                    {
                        return new ItemContent
                        {
                            IsCollection = true,
                            Name = directory.Name,
                            Path = directory.FullName,
                            Children = directory.Children.Select(child => child.ToDirectoryItemContent()).ToList()
                        };
                    }
                    break;
            }
            return null;
        }

        private static string CombineWithin(string basePath, string part)
        {
            string combined = Path.Combine(basePath, part);
            // Rejects a rooted part and any segment made only of dots and spaces that contains
            // ".."; for example "a/../b" and "..." throw, while "a..b" passes.
            if (Path.IsPathRooted(part) ||
                part.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                    .Any(segment => segment.Contains("..") && segment.Trim(' ', '.').Length == 0))
            {
                throw new ArgumentException(string.Format("The name '{0}' does not denote a location inside '{1}'.", part, basePath), "part");
            }
            return combined;
        }

        private static CoreFileType ToCoreFileType(this string value)
        {
            try
            {
                // Matching ignores case; any failure, including a null or unknown value, is traced
                // and falls back to CoreFileType.File.
                return (CoreFileType)Enum.Parse(typeof(CoreFileType), value, true);
            }
            catch
            {
                Logger.Trace("ToCoreFileType: Unable to convert {0} to any CoreFileType value.", value);
                return CoreFileType.File;
            }
        }

        #region --Variables--

        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        private static readonly Configuration Config = ConfigurationManager.CurrentConfiguration;

        #endregion --Variables--
    }
}
