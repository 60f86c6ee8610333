/*
 * Derives every local path and remote URL of the bulletin cache from two roots, the web source URL
 * and the local cache folder, and wraps the few file-system steps that work on them. The local
 * tree is root\platform.xml, then root\cache\ with history.xml, flag.xml, list.xml and their .tmp
 * counterparts, and root\cache\items\<guid>\ holding content.xml and image files. The remote tree
 * mirrors flag, list and items under the root URL. Both roots are set once in the constructor, and
 * each path is recomputed on every property read, so nothing is cached.
 */
namespace Norvomex.Bulletin.Internal
{
    using System;
    using System.IO;
    using Norvomex.Foundation.Core;

    internal class BulletinConfig
    {
        private static string PlatformFileName
        {
            get
            {
                return "platform.xml";
            }
        }

        private static string CacheFolderName
        {
            get
            {
                return "cache";
            }
        }

        private static string HistoryFileName
        {
            get
            {
                return "history.xml";
            }
        }

        private static string FlagFileName
        {
            get
            {
                return "flag.xml";
            }
        }

        private static string ListFileName
        {
            get
            {
                return "list.xml";
            }
        }

        private static string TempFlagFileName
        {
            get
            {
                return "flag.tmp";
            }
        }

        private static string TempListFileName
        {
            get
            {
                return "list.tmp";
            }
        }

        private static string ItemsFolderName
        {
            get
            {
                return "items";
            }
        }

        private static string ItemContentFileName
        {
            get
            {
                return "content.xml";
            }
        }

        private static string PathSeperator
        {
            get
            {
                // Used only by GetFolderPath, which also splits on the platform's separator.
                return "\\";
            }
        }

        private static string TempFilePattern
        {
            get
            {
                return "*.tmp";
            }
        }

        private static string UrlHeadSeperator
        {
            get
            {
                return "://";
            }
        }

        private static string UrlSeperator
        {
            get
            {
                return "/";
            }
        }

        private static string BulletinFolderName
        {
            get
            {
                return "Bulletin";
            }
        }

        // ================
        public BulletinConfig(string webSourceUrl, string localCachePath)
        {
            this.Initialize(webSourceUrl, localCachePath);
        }

        // ================
        public string RootFolderPath
        {
            get
            {
                return this.LocalCachePath;
            }
        }

        public string PlatformFilePath
        {
            get
            {
                return Path.Combine(this.RootFolderPath, PlatformFileName);
            }
        }

        public string CacheFolderPath
        {
            get
            {
                return Path.Combine(this.RootFolderPath, CacheFolderName);
            }
        }

        public string HistoryFilePath
        {
            get
            {
                return Path.Combine(this.CacheFolderPath, HistoryFileName);
            }
        }

        public string FlagFilePath
        {
            get
            {
                return Path.Combine(this.CacheFolderPath, FlagFileName);
            }
        }

        public string TempFlagFilePath
        {
            get
            {
                return Path.Combine(this.CacheFolderPath, TempFlagFileName);
            }
        }

        public string ListFilePath
        {
            get
            {
                return Path.Combine(this.CacheFolderPath, ListFileName);
            }
        }

        public string TempListFilePath
        {
            get
            {
                return Path.Combine(this.CacheFolderPath, TempListFileName);
            }
        }

        public string ItemsFolderPath
        {
            get
            {
                return Path.Combine(this.CacheFolderPath, ItemsFolderName);
            }
        }

        public string RootUrl
        {
            get
            {
                return this.WebSourceUrl;
            }
        }

        /// <summary>
        /// Parses RootUrl with Uri and returns its Host. A null or relative URL makes the Uri
        /// constructor throw; the exception is swallowed and the finally turns the missing result
        /// into an empty string, so this never returns null.
        /// </summary>
        public string HostName
        {
            get
            {
                string result = null;
                try
                {
                    try
                    {
                        result = new Uri(this.RootUrl).Host;
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    if (result == null)
                    {
                        result = string.Empty;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Joins RootUrl, '/' and the file name with no normalisation: for root R the result is
        /// R/flag.xml.
        /// </summary>
        public string FlagFileUrl
        {
            get
            {
                return string.Format("{0}{1}{2}", this.RootUrl, UrlSeperator, FlagFileName);
            }
        }

        public string ListFileUrl
        {
            get
            {
                return string.Format("{0}{1}{2}", this.RootUrl, UrlSeperator, ListFileName);
            }
        }

        // ================
        public string GetItemFolderPath(string itemGuid)
        {
            return Path.Combine(this.ItemsFolderPath, itemGuid);
        }

        public string GetItemContentFilePath(string itemGuid)
        {
            return Path.Combine(this.GetItemFolderPath(itemGuid), ItemContentFileName);
        }

        public string GetItemImageFilePath(string itemGuid, string imageFileName)
        {
            return Path.Combine(this.GetItemFolderPath(itemGuid), imageFileName);
        }

        /// <summary>
        /// Returns the text before the last path separator: "a\b\c.xml" gives "a\b". A null path, or
        /// one without a separator, gives an empty string.
        /// </summary>
        public string GetFolderPath(string filePath)
        {
            string result = null;
            try
            {
                try
                {
                    // LastIndexOfAny returns -1 when neither separator occurs, and Substring(0,
                    // -1) throws; that, and the NullReferenceException from a null path, land in
                    // the empty catch, so the finally supplies the empty result.
                    result = filePath.Substring(0, filePath.LastIndexOfAny(new[] { PathSeperator[0], Path.DirectorySeparatorChar }));
                }
                catch
                {
                }
            }
            finally
            {
                if (result == null)
                {
                    result = string.Empty;
                }
            }

            return result;
        }

        public string GetItemContentFileUrl(string itemGuid)
        {
            return this.GetItemFileUrl(itemGuid, ItemContentFileName);
        }

        public string GetItemImageFileUrl(string itemGuid, string imageName)
        {
            return GetItemFileUrl(itemGuid, imageName);
        }

        /// <summary>
        /// Appends the current DateTime ticks as a query value, so two requests for the same file
        /// get different URLs and a cache keyed on the URL cannot answer with an earlier copy.
        /// </summary>
        public string GetFileRequestUrl(string fileUrl)
        {
            return string.Format("{0}?timestamp={1}", fileUrl, DateTime.Now.Ticks);
        }

        // ================
        public void CreateFolder(string folderPath)
        {
            // Creates the folder and any missing parents only when the folder is absent, so
            // calling this on an existing folder does nothing.
            if (!Directory.Exists(folderPath))
            {
                var informationForNode = Directory.CreateDirectory(folderPath);

                if (informationForNode == null)
                {
                    throw new Exception(string.Format("Create folder '{0}' failed.", folderPath));
                }
            }
        }

        public void DeleteFolder(string folderPath)
        {
            // Deletes recursively. A folder that is already gone counts as done, while other IO or
            // access errors still propagate to the caller.
            try
            {
                Directory.Delete(folderPath, true);
            }
            catch (DirectoryNotFoundException)
            {
            }
        }

        public void DeleteTempFiles(string folderPath)
        {
            this.DeleteFiles(folderPath, TempFilePattern);
        }

        public void MoveFile(string oldFilePath, string newFilePath)
        {
            // Nothing happens when the source is missing. The target is deleted first because
            // File.Move throws if the destination exists; File.Delete on a missing target does not
            // throw, so this also covers the first move.
            if (File.Exists(oldFilePath))
            {
                File.Delete(newFilePath);
                File.Move(oldFilePath, newFilePath);
            }
        }

        // ================
        private void Initialize(string webSourceUrl, string localCachePath)
        {
            this.WebSourceUrl = webSourceUrl;
            // A null or empty cache path falls back to a Bulletin folder under
            // ConfigurationManager.DataLocation; the web URL is stored as given, unchecked.
            this.LocalCachePath = string.IsNullOrEmpty(localCachePath) ? Path.Combine(ConfigurationManager.DataLocation, BulletinFolderName) : localCachePath;
        }

        private string GetItemFileUrl(string itemGuid, string fileName)
        {
            return string.Format("{0}{1}{2}{3}{4}{5}{6}", this.RootUrl, UrlSeperator, ItemsFolderName, UrlSeperator, itemGuid, UrlSeperator, fileName);
        }

        private void DeleteFiles(string folderPath, string filePattern)
        {
            try
            {
                // Searches subfolders too, so every .tmp file below the folder is removed, not
                // only those directly in it.
                var files = Directory.GetFiles(folderPath, filePattern, SearchOption.AllDirectories);

                foreach (var f in files)
                {
                    try
                    {
                        File.Delete(f);
                    }
                    catch (DirectoryNotFoundException)
                    {
                    }
                }
            }
            catch (DirectoryNotFoundException)
            {
            }
        }

        /// <summary>
        /// Source and cache roots, set once by Initialize; every public path and URL derives from
        /// these two.
        /// </summary>
        private string WebSourceUrl { get; set; }

        private string LocalCachePath { get; set; }
    }
}
