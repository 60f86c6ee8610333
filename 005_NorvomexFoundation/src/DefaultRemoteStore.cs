/*
 * Maps shared content to locations on disk: a store root, per-type subfolders beneath it, a
 * thumbnail folder in the temp directory, and temp file names. The directory getters create their
 * folder when it is absent, so callers can write to the returned path directly. The root comes
 * from the path given to the constructor, or, without one, from the user's Downloads folder, in
 * which case the registry download path is also rewritten through Configure.
 */
using System;
using System.IO;
using Norvomex.Share.Adapter;
using NorvomexSdk;
using Norvomex.Common;

namespace Norvomex.Foundation
{
    class DefaultRemoteStore : IRemoteFileStore
    {
        /// <summary>
        /// Empty selects the default root branch in GetStoreRoot. Any other value is treated as the
        /// parent of the root folder.
        /// </summary>
        private string _customizePath = string.Empty;
       public DefaultRemoteStore(string customizePath)
        {
            _customizePath = customizePath;
        }

       public DefaultRemoteStore()
       {
           _customizePath = string.Empty;
       }

       public string GetRemoteItemDir(ContentType type, string fileName)
        {
            string RootPath = GetStoreRoot();
            // Each listed type gets its own subfolder, so Picture under a root R gives R\Photo.
            // Any other type matches no case and uses the root itself.
            switch (type)
            {
                case ContentType.App:
                    RootPath = Path.Combine(RootPath, "App");
                    break;
                case ContentType.Contact:
                    RootPath = Path.Combine(RootPath, "Contact");
                    break;
                case ContentType.Document:
                    RootPath = Path.Combine(RootPath, "Document");
                    break;
                case ContentType.Music:
                    RootPath = Path.Combine(RootPath, "Music");
                    break;
                case ContentType.Picture:
                    RootPath = Path.Combine(RootPath, "Photo");
                    break;
                case ContentType.Ppt:
                    RootPath = Path.Combine(RootPath, "ppt");
                    break;
                case ContentType.Video:
                    RootPath = Path.Combine(RootPath, "Video");
                    break;
            }
            if (!Directory.Exists(RootPath))
            {
                Directory.CreateDirectory(RootPath);
            }
            return RootPath;
        }

		public string GetRemoteItemThumbnail(string DeviceId, ContentType type, string itemId)
        {
           string folder = this.GetThumbnailDir();
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // Only the last path segment of itemId is used, so a\b\c.jpg becomes c.jpg directly in
            // the thumbnail folder. For . or .. the name is empty, and the folder path itself is
            // returned.
            string item = GetLeafName(itemId);
            return Path.Combine(folder, item);
        }


        public string GetStoreRoot()
        {
            string rootPath = string.Empty;
            // Without a custom path the default is Downloads\Norvomex under the user profile, and
            // the registry value is rewritten on every call.
            if (_customizePath == string.Empty)
            {
                string path = Path.Combine(EnvironmentExtension.UserProfile, "Downloads");
                rootPath = Path.Combine(path, "Norvomex");

                Configure.UpdateRegisterDownloadPath(rootPath);
            }
            else
            {
                // A custom path always gets "Norvomex" appended, for example D:\Files becomes
                // D:\Files\Norvomex.
                rootPath = Path.Combine(_customizePath, "Norvomex");
            }

            if (!Directory.Exists(rootPath))
            {
                Directory.CreateDirectory(rootPath);
            }
            return rootPath;
        }

        public string CreateTempFileName(string suggestName)
        {
            // With no usable name, Path.GetTempFileName creates a new empty file and returns its
            // unique path. With a name, only the path in the temp directory is built; no file is
            // created, and a file of that name may already exist there.
            string name = string.IsNullOrEmpty(suggestName) ? string.Empty : GetLeafName(suggestName);
            if (string.IsNullOrEmpty(name))
            {
                return Path.GetTempFileName();
            }
            else
            {
                return Path.Combine(Path.GetTempPath(), name);
            }
        }

        private static string GetLeafName(string name)
        {
            string leaf = Path.GetFileName(name);
            // Path.GetFileName returns null only for null input and an empty string for a trailing
            // separator. Together with the two dot names, these cases all map to empty.
            if (leaf == null || leaf == "." || leaf == "..")
            {
                return string.Empty;
            }
            return leaf;
        }

        public string GetTempDir()
        {
            return Path.GetTempPath();
        }

        public string GetThumbnailDir()
        {
			// Fixed location under the temp directory, independent of the configured store root.
			string path = Path.Combine(Path.GetTempPath(), "Evritra", "Norvomex", "Thumbnail");
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			return path;
        }

    }
}
