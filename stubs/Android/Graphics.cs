// Stand-in for Android's small value types: Android.OS (Bundle, storage, parcelables),
// Android.Net.Uri, Android.Graphics (colours, drawables, bitmaps as placeholders),
// Android.Media.ThumbnailUtils and Android.Webkit.MimeTypeMap.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.OS
{
    public interface IParcelable : Runtime.IJavaObject
    {
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public static class Environment
    {
        /// <summary>The device's shared storage: the sdcard folder of the host's device folder.</summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(App.Host.ExternalStorage);
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, OS.IParcelable
    {
        private readonly string uri;

        private Uri(string uri)
        {
            this.uri = uri;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri("file://" + file.AbsolutePath);
        }

        public string Scheme => uri.Substring(0, Math.Max(0, uri.IndexOf(':')));

        /// <summary>The path after the authority, e.g. /external/audio/media.</summary>
        public string Path
        {
            get
            {
                var rest = uri.Substring(uri.IndexOf(':') + 1);
                if (!rest.StartsWith("//"))
                {
                    return rest;
                }
                var slash = rest.IndexOf('/', 2);
                return slash < 0 ? "" : System.Uri.UnescapeDataString(rest.Substring(slash));
            }
        }

        public override string ToString()
        {
            return uri;
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb)
        {
            ToArgb = argb;
        }

        public int ToArgb { get; }

        public static Color Black => new Color(unchecked((int)0xff000000));
        public static Color White => new Color(unchecked((int)0xffffffff));
        public static Color SkyBlue => new Color(unchecked((int)0xff87ceeb));
        public static Color Transparent => new Color(0);

        public static Color ParseColor(string colorString)
        {
            var argb = Convert.ToUInt32(colorString.TrimStart('#'), 16);
            return new Color(unchecked((int)(colorString.Length == 7 ? argb | 0xff000000 : argb)));
        }
    }

    /// <summary>A placeholder: nothing is decoded or drawn.</summary>
    public class Bitmap : Java.Lang.Object
    {
        public Bitmap(string source)
        {
            Source = source;
        }

        public string Source { get; }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutHeight { get; set; }
            public int OutWidth { get; set; }
        }

        /// <summary>Null for a missing file, and none when only the bounds are asked for.</summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName) || (opts != null && opts.InJustDecodeBounds))
            {
                return null;
            }
            return new Bitmap(pathName);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }
}

namespace Android.Media
{
    public static class ThumbnailUtils
    {
        public static Graphics.Bitmap CreateVideoThumbnail(string filePath, Provider.ThumbnailKind kind)
        {
            return File.Exists(filePath) ? new Graphics.Bitmap(filePath) : null;
        }
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        private static readonly Dictionary<string, string> Types = new Dictionary<string, string>
        {
            { "txt", "text/plain" }, { "html", "text/html" }, { "pdf", "application/pdf" },
            { "doc", "application/msword" }, { "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" },
            { "png", "image/png" }, { "gif", "image/gif" }, { "mp3", "audio/mpeg" },
            { "ogg", "audio/ogg" }, { "wav", "audio/x-wav" }, { "mp4", "video/mp4" },
            { "3gp", "video/3gpp" }, { "apk", "application/vnd.android.package-archive" },
            { "zip", "application/zip" },
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>The extension after the last dot of the last path segment, else "".</summary>
        public static string GetFileExtensionFromUrl(string url)
        {
            var name = url.Substring(url.LastIndexOf('/') + 1);
            var dot = name.LastIndexOf('.');
            return dot < 0 ? "" : name.Substring(dot + 1);
        }

        public string GetMimeTypeFromExtension(string extension)
        {
            string type;
            return Types.TryGetValue(extension.ToLowerInvariant(), out type) ? type : null;
        }
    }
}
