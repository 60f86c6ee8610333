// The Android host's part for the picker's audio screen, on the stand-in: points the device
// at a storage folder, starts musicActivity as Android would, lists, searches, selects and
// sends, and prints what the share chooser received.
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Widget;
using Norvomex;

namespace AndroidPicker
{
    static class Program
    {
        static void Main(string[] args)
        {
            // The device folder: the first argument, else a small one made here (sdcard/ = storage).
            Host.DeviceFolder = args.Length > 0 ? args[0] : MakeDevice();
            Host.Start(new Intent().SetClassName("Norvomex.Picker", "Norvomex.musicActivity"));

            var list = Host.Top.FindViewById<ListView>(Resource.Id.lstMusic);
            Console.WriteLine("Audio files: " + list.ChildCount);

            // Search, tick the first match on the results screen, and go back.
            ((SearchView)Host.Menu.FindItem(Resource.Id.audiosearch).ActionView).SetQuery("rock", true);
            var results = Host.Top.FindViewById<ListView>(Resource.Id.lstMusic);
            Console.WriteLine("Matches for \"rock\": " + results.ChildCount);
            if (results.ChildCount > 0)
            {
                results.PerformItemClick(results.GetChildAt(0), 0, 0);
            }
            Host.SelectMenuItem(Resource.Id.cancelSearch);

            // Tick the last file of the full list, then send and confirm.
            if (list.ChildCount > 1)
            {
                list.PerformItemClick(list.GetChildAt(list.ChildCount - 1), list.ChildCount - 1, 0);
            }
            Host.SelectMenuItem(Resource.Id.sendMusic);
            var dialog = Host.Dialog as AlertDialog;
            if (dialog == null)
            {
                Console.WriteLine(Host.Toasts.LastOrDefault());
                return;
            }
            Console.WriteLine(dialog.Message);
            dialog.GetButton((int)DialogButtonType.Positive).PerformClick();

            var share = Host.Sent.Last();
            Console.WriteLine("Share chooser: " + share.Action + " (" + share.Type + ")");
            foreach (var uri in share.GetParcelableArrayListExtra(Intent.ExtraStream))
            {
                Console.WriteLine("  " + uri);
            }
        }

        static string MakeDevice()
        {
            var device = Path.Combine(Path.GetTempPath(), "norvomex-android-example");
            foreach (var file in new[] { "Music/Rock Anthem.mp3", "Music/Quiet Piano.mp3", "Download/rock-live.ogg", "Download/notes.txt" })
            {
                var path = Path.Combine(device, "sdcard", file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, new byte[1 << 20]);
            }
            return device;
        }
    }
}
