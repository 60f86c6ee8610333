// Stand-in for the media provider (Android.Provider.MediaStore, Android.Content.ContentResolver,
// Android.Database.ICursor): the external volume indexes the files of the device's sdcard
// folder, by type from their extensions; audio, images and video leave out hidden folders and
// folders holding a .nomedia file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Database;
using Android.Provider;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        void Close();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        bool MoveToFirst();
        bool MoveToNext();
    }
}

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        private class Cursor : Java.Lang.Object, ICursor
        {
            private readonly string[] columns;
            private readonly List<string[]> rows;
            private int position = -1;

            public Cursor(string[] columns, List<string[]> rows)
            {
                this.columns = columns;
                this.rows = rows;
            }

            public int Count => rows.Count;
            public void Close() { }
            public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
            public bool MoveToFirst() => (position = 0) < rows.Count;
            public bool MoveToNext() => ++position < rows.Count;
            public string GetString(int columnIndex) => rows[position][columnIndex];

            public int GetColumnIndexOrThrow(string columnName)
            {
                var index = GetColumnIndex(columnName);
                if (index < 0)
                {
                    throw new ArgumentException("column '" + columnName + "' does not exist");
                }
                return index;
            }
        }

        /// <summary>
        /// content://media/VOLUME/(audio|images|video)/media[/ID] or content://media/VOLUME/file[/ID];
        /// columns _id and _data; selection and order are not read.
        /// </summary>
        public ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var segments = uri.Path.Trim('/').Split('/');
            var kind = segments.Length > 1 ? segments[1] : "";
            long id;
            var item = long.TryParse(segments.Last(), out id) ? id : 0;
            var rows = MediaStore.Index(segments[0], kind)
                .Where(f => item == 0 || f.Key == item)
                .Select(f => projection.Select(c => c == MediaStore.MediaColumns.Data ? f.Value : c == MediaStore.MediaColumns.Id ? f.Key.ToString() : null).ToArray())
                .ToList();
            return new Cursor(projection, rows);
        }
    }
}

namespace Android.Provider
{
    public enum ThumbnailKind
    {
        MicroKind = 3,
    }

    public class MediaStore : Java.Lang.Object
    {
        private static readonly Dictionary<string, string[]> Extensions = new Dictionary<string, string[]>
        {
            { "audio", new[] { ".mp3", ".m4a", ".aac", ".ogg", ".wav", ".flac", ".amr", ".mid" } },
            { "images", new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" } },
            { "video", new[] { ".mp4", ".3gp", ".mkv", ".webm", ".avi" } },
        };

        /// <summary>The files of a volume of one kind with their row ids (1, 2, ... over all files in path order).</summary>
        internal static IEnumerable<KeyValuePair<long, string>> Index(string volume, string kind)
        {
            var root = volume == "external" ? Host.ExternalStorage : null;
            if (root == null || !Directory.Exists(root))
            {
                return Enumerable.Empty<KeyValuePair<long, string>>();
            }
            return Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal)
                .Select((p, i) => new KeyValuePair<long, string>(i + 1, p))
                .Where(f => IsKind(f.Value, kind) && !(Extensions.ContainsKey(kind) && IsNoMedia(root, f.Value))).ToList();
        }

        /// <summary>Whether a folder from the volume's root down to the file is hidden or holds a .nomedia file.</summary>
        private static bool IsNoMedia(string root, string path)
        {
            for (var folder = System.IO.Path.GetDirectoryName(path); folder.Length >= root.Length; folder = System.IO.Path.GetDirectoryName(folder))
            {
                if (File.Exists(System.IO.Path.Combine(folder, ".nomedia")) || folder.Length > root.Length && System.IO.Path.GetFileName(folder).StartsWith("."))
                {
                    return true;
                }
            }
            return false;
        }

        internal static bool IsKind(string path, string kind)
        {
            string[] extensions;
            return !Extensions.TryGetValue(kind, out extensions) || extensions.Contains(System.IO.Path.GetExtension(path).ToLowerInvariant());
        }

        private static Net.Uri Collection(string volume, string kind)
        {
            return Net.Uri.Parse("content://media/" + volume + "/" + kind + (kind == "file" ? "" : "/media"));
        }

        public static class MediaColumns
        {
            public const string Data = "_data";
            public const string Id = "_id";
        }

        public static class Files
        {
            public static Net.Uri GetContentUri(string volumeName) => Collection(volumeName, "file");
        }

        public static class Audio
        {
            public static class Media
            {
                public static Net.Uri GetContentUri(string volumeName) => Collection(volumeName, "audio");

                public static class InterfaceConsts
                {
                    public const string Data = MediaColumns.Data;
                }
            }
        }

        public static class Images
        {
            public static class Media
            {
                public static Net.Uri ExternalContentUri => Collection("external", "images");

                public static class InterfaceConsts
                {
                    public const string Data = MediaColumns.Data;
                }
            }
        }

        public static class Video
        {
            public static class Media
            {
                public static Net.Uri ExternalContentUri => Collection("external", "video");
            }
        }
    }
}
