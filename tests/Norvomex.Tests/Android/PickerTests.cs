extern alias android;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Widget;
using Xunit;

namespace Norvomex.Tests.Android
{
    using R = android::Norvomex.Resource;

    /// <summary>
    /// The picker's screens as the Android stand-in starts them, on a device folder made per
    /// test (sdcard/ for storage, data/app/ for installed packages). The host is one static state, so these tests run one after another in this class.
    /// </summary>
    public class PickerTests : IDisposable
    {
        private readonly string device = Path.Combine(Path.GetTempPath(), "norvomex-android-" + Guid.NewGuid().ToString("N"));

        public PickerTests()
        {
            Host.Reset();
            Host.DeviceFolder = device;
            Directory.CreateDirectory(Path.Combine(device, "sdcard"));
        }

        public void Dispose()
        {
            Host.Reset();
            Directory.Delete(device, true);
        }

        private string Make(string relative, int bytes = 2097022)
        {
            var path = Path.Combine(device, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[bytes]);
            return path;
        }

        private static Activity Start(string activity)
        {
            return Host.Start(new Intent().SetClassName("Norvomex.Picker", "Norvomex." + activity));
        }

        private static void Tap(ListView list, int row)
        {
            list.PerformItemClick(list.GetChildAt(row), row, row);
        }

        private static void Confirm(string message)
        {
            var dialog = (AlertDialog)Host.Dialog;
            Assert.Equal(message, dialog.Message);
            dialog.GetButton((int)DialogButtonType.Positive).PerformClick();
        }

        /// <summary>The files the last share intent hands on, with its type.</summary>
        private static string[] Shared(string type)
        {
            var intent = Host.Sent.Last();
            Assert.Equal(Intent.ActionSendMultiple, intent.Action);
            Assert.Equal(type, intent.Type);
            return intent.GetParcelableArrayListExtra(Intent.ExtraStream).Select(u => u.ToString().Substring("file://".Length)).ToArray();
        }

        private static string Text(ListView list, int row, int id)
        {
            return list.GetChildAt(row).FindViewById<TextView>(id).Text;
        }

        [Fact]
        public void AppsScreenSendsTheSelectedPackagesAfterConfirming()
        {
            Make("data/app/com.example.maps.apk");
            var notes = Make("data/app/com.example.notes.apk", 3145533);
            var list = Start("AppsAndGamesActivity").FindViewById<ListView>(R.Id.listView1);

            Assert.Equal(2, list.ChildCount);
            Assert.Equal("com.example.notes", Text(list, 1, R.Id.checkedTextView1));
            Assert.Equal("Apk Size: 3MB", Text(list, 1, R.Id.textView_docSize));
            Tap(list, 1);
            Assert.True(list.GetChildAt(1).FindViewById<CheckedTextView>(R.Id.checkedTextView1).Checked);
            Host.SelectMenuItem(R.Id.sendMenu);
            Confirm("Send 1 app?");

            Assert.Equal(new[] { notes }, Shared("application/vnd.android.package-archive"));
        }

        [Fact]
        public void AudioScreenSearchesAndSendsWhatWasTickedOnBothLists()
        {
            var rock = Make("sdcard/Music/rock.mp3");
            var piano = Make("sdcard/Music/piano.ogg");
            Make("sdcard/Music/rock.txt");
            var list = Start("musicActivity").FindViewById<ListView>(R.Id.lstMusic);
            Assert.Equal(2, list.ChildCount);

            // Upper case and a trailing blank still match the lower-case name.
            ((SearchView)Host.Menu.FindItem(R.Id.audiosearch).ActionView).SetQuery("ROCK ", true);
            Assert.Equal("MusicSearchActivity", Host.Top.GetType().Name);
            var results = Host.Top.FindViewById<ListView>(R.Id.lstMusic);
            Assert.Equal(1, results.ChildCount);
            Assert.Equal("rock.mp3", Text(results, 0, R.Id.nameofmusic));
            Tap(results, 0);
            Host.SelectMenuItem(R.Id.cancelSearch);

            Tap(list, 0);
            Host.SelectMenuItem(R.Id.sendMusic);
            Confirm("Send 2 audio clips?");
            Assert.Equal(new[] { rock, piano }, Shared("audio/*"));
        }

        [Fact]
        public void TappingARowTwiceLeavesNothingToSend()
        {
            Make("sdcard/Music/rock.mp3");
            var list = Start("musicActivity").FindViewById<ListView>(R.Id.lstMusic);
            Tap(list, 0);
            Tap(list, 0);

            Assert.False(list.GetChildAt(0).FindViewById<CheckedTextView>(R.Id.nameofmusic).Checked);
            Host.SelectMenuItem(R.Id.sendMusic);
            Assert.Null(Host.Dialog);
            Assert.Equal("Nothing to send.", Host.Toasts.Last());
        }

        [Fact]
        public void PicturesScreenAddsGalleryPicksOnceRemovesClearsAndSends()
        {
            var beach = Make("sdcard/DCIM/beach.jpg");
            var cat = Make("sdcard/DCIM/cat.png");
            var notes = Make("sdcard/notes.txt");
            var activity = Start("picturesActivity");
            var list = activity.FindViewById<ListView>(R.Id.lstPictures);
            var add = activity.FindViewById<Button>(R.Id.buttonAdd);

            foreach (var picked in new[] { beach, cat, beach, notes })
            {
                add.PerformClick();
                Host.Pick(picked);
            }
            Assert.Equal(2, list.ChildCount);
            Assert.Equal("cat.png", Text(list, 1, R.Id.sizeoffile));
            Assert.Equal("2MB", Text(list, 1, R.Id.sizemb));
            Assert.NotNull(list.GetChildAt(1).FindViewById<ImageView>(R.Id.fileiconImg).Image);

            list.GetChildAt(0).FindViewById<Button>(R.Id.removeFileBtn).PerformClick();
            Assert.Equal(1, list.ChildCount);
            Host.SelectMenuItem(R.Id.sendPictures);
            Assert.Equal(new[] { cat }, Shared("image/*"));

            activity.FindViewById<Button>(R.Id.buttonClear).PerformClick();
            Assert.Equal(0, list.ChildCount);
            Host.SelectMenuItem(R.Id.sendPictures);
            Assert.Equal("Nothing to send", Host.Toasts.Last());
        }

        [Fact]
        public void VideosScreenAddsGalleryPicksRemovesAndSends()
        {
            var trip = Make("sdcard/Movies/trip.mp4");
            var party = Make("sdcard/Movies/party.3gp");
            var activity = Start("videoActivity");
            var list = activity.FindViewById<ListView>(R.Id.videocodesListView1);

            foreach (var picked in new[] { trip, party })
            {
                activity.FindViewById<Button>(R.Id.Videos).PerformClick();
                Host.Pick(picked);
            }
            Assert.Equal("party.3gp", Text(list, 1, R.Id.textname));
            Assert.NotNull(list.GetChildAt(1).FindViewById<ImageView>(R.Id.imageView1).Image);
            list.GetChildAt(0).FindViewById<Button>(R.Id.deleteVidButton).PerformClick();

            Host.SelectMenuItem(R.Id.videos_menu_submit_button);
            Assert.Equal(new[] { party }, Shared("video/*"));
        }

        [Fact]
        public void DocumentsScreenFiltersSearchesSelectsAndSends()
        {
            var report = Make("sdcard/Documents/Report.pdf");
            var budget = Make("sdcard/Documents/budget.xlsx");
            var letter = Make("sdcard/Download/report-letter.docx");
            Make("sdcard/Music/report.mp3");
            var list = Start("documentActivity").FindViewById<ListView>(R.Id.listView1);
            Assert.Equal(3, list.ChildCount);

            var search = (SearchView)Host.Menu.FindItem(R.Id.searchnShareSearch).ActionView;
            search.SetQuery("REPORT", false);
            Assert.Equal(2, list.ChildCount);
            search.SetQuery("REPORT", true);
            var results = Host.Top.FindViewById<ListView>(R.Id.MySearchListView);
            Assert.Equal("report-letter.docx", Text(results, 1, R.Id.textView1));
            Tap(results, 1);
            Host.SelectMenuItem(R.Id.documents_menu_submit_button);
            Assert.True(list.GetChildAt(1).FindViewById<CheckedTextView>(R.Id.textview_apt_check).Checked);

            search.SetQuery("", false);
            Assert.Equal(3, list.ChildCount);
            Tap(list, 1);
            Host.SelectMenuItem(R.Id.searchnShareShare);
            Confirm("Send 2 documents?");
            Assert.Equal(new[] { letter, budget }, Shared("*/*"));
            Assert.DoesNotContain(report, Shared("*/*"));
        }

        [Fact]
        public void FilesScreenBrowsesSearchesPreviewsAndSendsFoldersExpanded()
        {
            var song = Make("sdcard/Music/song.mp3");
            var live = Make("sdcard/Music/Live/encore.mp3");
            Make("sdcard/Music/.thumbs/cover.jpg");
            Make("sdcard/Music/.nomedia", 0);
            var holiday = Make("sdcard/Pictures/holiday.jpg");
            Make("sdcard/Pictures/.holiday.jpg");
            Make("sdcard/.hidden.txt");
            var files = Start("phoneOrSdCard");
            files.FindViewById<Button>(R.Id.restartButton).PerformClick();
            Host.Dialog.FindViewById<Button>(R.Id.okYes).PerformClick();

            // The phone's root lists its visible entries; a tap opens a folder.
            var folder = Host.Top.FindViewById<ListView>(R.Id.file_list_fragment);
            Assert.Equal(new[] { "Music", "Pictures" }, Enumerable.Range(0, folder.ChildCount).Select(i => Text(folder, i, R.Id.TextViewOfFile)));
            Assert.Equal("2 Items", Text(folder, 1, R.Id.TextViewSize));
            Tap(folder, 0);
            Assert.Equal(new[] { "Live", "song.mp3" }, Enumerable.Range(0, folder.ChildCount).Select(i => Text(folder, i, R.Id.TextViewOfFile)));
            folder.GetChildAt(1).FindViewById<Button>(R.Id.preview).PerformClick();
            Assert.Equal(Intent.ActionView, Host.Sent.Last().Action);
            Assert.Equal("audio/mpeg", Host.Sent.Last().Type);
            folder.GetChildAt(0).FindViewById<CheckBox>(R.Id.checkBox).PerformClick();
            folder.GetChildAt(1).FindViewById<CheckBox>(R.Id.checkBox).PerformClick();
            folder.GetChildAt(1).FindViewById<CheckBox>(R.Id.checkBox).PerformClick();

            // Search all files matches names only and skips hidden files.
            Host.SelectMenuItem(R.Id.search);
            ((EditText)Host.Dialog.View).Text = "HOLIDAY";
            ((AlertDialog)Host.Dialog).GetButton((int)DialogButtonType.Positive).PerformClick();
            var results = Host.Top.FindViewById<ListView>(R.Id.search_results);
            Assert.Equal(1, results.ChildCount);
            results.GetChildAt(0).FindViewById<CheckBox>(R.Id.checkBox).PerformClick();
            Host.SelectMenuItem(R.Id.add);
            Assert.True(folder.GetChildAt(0).FindViewById<CheckBox>(R.Id.checkBox).Checked);
            Host.SelectMenuItem(R.Id.Devices);

            var chosen = files.FindViewById<ListView>(R.Id.lstFiles);
            Assert.Equal(2, chosen.ChildCount);
            Assert.Equal("1 Items", Text(chosen, 0, R.Id.sizemb));
            Host.SelectMenuItem(R.Id.sendPictures);
            Confirm("Send 2 files?");
            Assert.Equal(new[] { live, holiday }, Shared("*/*"));
            Assert.DoesNotContain(song, Shared("*/*"));
        }

        [Fact]
        public void FolderExpansionSkipsHiddenFilesAndHiddenFolders()
        {
            var top = Make("sdcard/Backup/a.txt");
            var deep = Make("sdcard/Backup/x/y/b.txt");
            Make("sdcard/Backup/.c.txt");
            Make("sdcard/Backup/.cache/d.txt");
            Make("sdcard/Backup/x/.e.txt");
            var found = new List<Java.IO.File>();

            ((android::Norvomex.phoneOrSdCard)Start("phoneOrSdCard")).listF(Path.Combine(device, "sdcard/Backup"), found);
            Assert.Equal(new[] { top, deep }, found.Select(f => f.Path).OrderBy(p => p));
        }
    }
}
