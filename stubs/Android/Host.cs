// Stand-in for the Android system around an app: the device (a folder: sdcard/ is its shared
// storage, data/app/ its installed .apk files), the app's
// resources (its layout, menu and xml files, read at run time), the activity stack, and what the
// app hands to other apps (share chooser, viewers, gallery), recorded and not performed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;

namespace Android.App
{
    public static class Host
    {
        private static Activity pendingCaller;
        private static int pendingRequest;

        /// <summary>The folder standing for the device; set it, or the ANDROID_DEVICE variable.</summary>
        public static string DeviceFolder { get; set; } = System.Environment.GetEnvironmentVariable("ANDROID_DEVICE") ?? "device";

        public static string ExternalStorage => Path.GetFullPath(Path.Combine(DeviceFolder, "sdcard"));

        public static Application Application { get; } = new Application();

        /// <summary>The started activities, the one on screen last.</summary>
        public static List<Activity> Activities { get; } = new List<Activity>();

        public static Activity Top => Activities.LastOrDefault();

        /// <summary>The options menu of the activity on screen.</summary>
        public static IMenu Menu => Top?.Menu;

        /// <summary>Implicit intents the app started: share chooser, ACTION_VIEW, ACTION_PICK.</summary>
        public static List<Intent> Sent { get; } = new List<Intent>();

        public static List<string> Toasts { get; } = new List<string>();

        public static List<Dialog> Dialogs { get; } = new List<Dialog>();

        public static Dialog Dialog => Dialogs.LastOrDefault();

        /// <summary>Starts an activity as the launcher or another app would.</summary>
        public static Activity Start(Intent intent)
        {
            return StartActivity(null, intent, -1);
        }

        /// <summary>Taps an item of the options menu (Android.Resource.Id.Home is the Up button).</summary>
        public static bool SelectMenuItem(int itemId)
        {
            return Menu.PerformIdentifierAction(itemId, 0);
        }

        /// <summary>
        /// The gallery's answer to the app's ACTION_PICK: the content URI of the file in the
        /// collection asked for, or Canceled when the collection doesn't hold it.
        /// </summary>
        public static void Pick(string path)
        {
            var collection = Sent.Last(i => i.Action == Intent.ActionPick).Data;
            var segments = collection.Path.Trim('/').Split('/');
            var row = Provider.MediaStore.Index(segments[0], segments[1]).FirstOrDefault(f => f.Value == Path.GetFullPath(path));
            var caller = pendingCaller;
            pendingCaller = null;
            if (row.Key == 0)
            {
                caller.PerformActivityResult(pendingRequest, Result.Canceled, null);
                return;
            }
            var data = new Intent().SetData(Net.Uri.Parse(collection + "/" + row.Key));
            caller.PerformActivityResult(pendingRequest, Result.Ok, data);
        }

        /// <summary>Closes every activity and forgets what was recorded.</summary>
        public static void Reset()
        {
            Activities.Clear();
            Sent.Clear();
            Toasts.Clear();
            Dialogs.Clear();
            pendingCaller = null;
        }

        internal static Activity StartActivity(Activity caller, Intent intent, int requestCode)
        {
            if (intent.Component == null)
            {
                Sent.Add(intent);
                if (requestCode >= 0)
                {
                    pendingCaller = caller;
                    pendingRequest = requestCode;
                }
                return null;
            }
            var activity = (Activity)Activator.CreateInstance(intent.Component, true);
            activity.Intent = intent;
            Resources.App = intent.Component;
            Activities.Add(activity);
            activity.PerformCreate();
            activity.PerformResume();
            return activity;
        }

        internal static void Finish(Activity activity)
        {
            var wasTop = activity == Top;
            activity.IsFinishing = true;
            Activities.Remove(activity);
            if (wasTop && Top != null)
            {
                Top.PerformResume();
            }
        }

        /// <summary>
        /// The app's resources: files Resources/{layout,menu,xml}/NAME.xml (beside the app's
        /// assembly, or the ANDROID_RESOURCES folder), named as the app's Resource class names
        /// them; @string values from values/strings.xml.
        /// </summary>
        public static class Resources
        {
            private static Type resourceClass;

            public static string Folder { get; set; } = System.Environment.GetEnvironmentVariable("ANDROID_RESOURCES");

            internal static Type App
            {
                set
                {
                    resourceClass = value.Assembly.GetType(value.Namespace + ".Resource") ?? resourceClass;
                    Folder = Folder ?? Path.Combine(Path.GetDirectoryName(new Uri(value.Assembly.CodeBase).LocalPath), "Resources");
                }
            }

            internal static XDocument Load(int resourceId)
            {
                // The designer may give one number several names (two generations of one file).
                var file = new[] { "Layout", "Menu", "Xml" }
                    .SelectMany(kind => (resourceClass.GetNestedType(kind)?.GetFields() ?? new FieldInfo[0])
                        .Where(f => f.IsLiteral && (int)f.GetRawConstantValue() == resourceId)
                        .Select(f => Path.Combine(Folder, kind.ToLowerInvariant(), f.Name + ".xml")))
                    .FirstOrDefault(File.Exists);
                if (file == null)
                {
                    throw new FileNotFoundException("No resource file for 0x" + resourceId.ToString("x"));
                }
                return XDocument.Load(file);
            }

            /// <summary>The number of @+id/NAME, @id/NAME or @android:id/NAME; -1 for none.</summary>
            internal static int Id(string reference)
            {
                if (reference == null)
                {
                    return -1;
                }
                var name = reference.Substring(reference.IndexOf('/') + 1);
                var platform = reference.StartsWith("@android:");
                var ids = platform ? typeof(Android.Resource.Id) : resourceClass.GetNestedType("Id");
                var field = ids.GetField(name, BindingFlags.Public | BindingFlags.Static | (platform ? BindingFlags.IgnoreCase : 0));
                if (field == null)
                {
                    throw new KeyNotFoundException("No id " + reference);
                }
                return (int)field.GetRawConstantValue();
            }

            internal static string Attribute(XElement element, string name)
            {
                var value = element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;
                if (value != null && value.StartsWith("@string/"))
                {
                    value = XDocument.Load(Path.Combine(Folder, "values", "strings.xml")).Root.Elements()
                        .First(e => (string)e.Attribute("name") == value.Substring(8)).Value;
                }
                return value;
            }
        }
    }
}
