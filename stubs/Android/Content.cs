// Stand-in for Android.Content and Android.Content.PM: contexts, intents, and the package
// manager, which answers from the .apk files of the device folder's data/app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";

        public virtual Context ApplicationContext => Host.Application;

        public virtual ApplicationInfo ApplicationInfo => Host.Application.ApplicationInfo;

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public PackageManager PackageManager { get; } = new PackageManager();

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return name == LayoutInflaterService ? new Views.LayoutInflater(this) : null;
        }

        public virtual void StartActivity(Intent intent)
        {
            Host.StartActivity(null, intent, -1);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraStream = "android.intent.extra.STREAM";

        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; private set; }
        public Net.Uri Data { get; set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }

        /// <summary>The activity class an explicit intent names; null for an implicit one.</summary>
        public Type Component { get; private set; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetData(Net.Uri data) { Data = data; return this; }
        public Intent SetDataAndType(Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetClass(Context packageContext, Type type) { Component = type; return this; }

        /// <summary>Names the activity as the manifest does: package = the app's assembly name.</summary>
        public Intent SetClassName(string packageName, string className)
        {
            Component = System.Type.GetType(className + ", " + packageName, true);
            return this;
        }

        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value)
        {
            extras[name] = value.ToList();
            return this;
        }

        public IList<IParcelable> GetParcelableArrayListExtra(string name)
        {
            object value;
            return extras.TryGetValue(name, out value) ? (IList<IParcelable>)value : null;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string SourceDir { get; set; }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }

        /// <summary>One package per .apk in data/app; its name is the file's name less ".apk".</summary>
        public IList<PackageInfo> GetInstalledPackages(PackageInfoFlags flags)
        {
            var folder = Path.Combine(Host.DeviceFolder, "data", "app");
            if (!Directory.Exists(folder))
            {
                return new List<PackageInfo>();
            }
            return Directory.GetFiles(folder, "*.apk").OrderBy(p => p, StringComparer.Ordinal)
                .Select(p => new PackageInfo
                {
                    PackageName = Path.GetFileNameWithoutExtension(p),
                    ApplicationInfo = new ApplicationInfo { PackageName = Path.GetFileNameWithoutExtension(p), SourceDir = p },
                }).ToList();
        }

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            var package = GetInstalledPackages(flags).FirstOrDefault(p => p.PackageName == packageName);
            if (package == null)
            {
                throw new NameNotFoundException(packageName);
            }
            return package.ApplicationInfo;
        }

        /// <summary>The package name stands as label: no package here declares one.</summary>
        public string GetApplicationLabel(ApplicationInfo info)
        {
            return info.PackageName;
        }

        public Drawable GetApplicationIcon(string packageName)
        {
            GetApplicationInfo(packageName, 0);
            return new Drawable();
        }
    }
}
