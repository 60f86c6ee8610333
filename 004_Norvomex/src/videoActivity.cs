using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

using System;
using Android.Graphics;
using Android.Provider;
using Android;
using Java.IO;
using Android.Database;
using System.Linq;
using Android.Media;
using Android.Views;
using Android.Graphics.Drawables;

namespace Norvomex
{
    [Activity(Label = "...         send videos", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@android:style/Theme.Holo.Light.DarkActionBar")]
    class videoActivity : Activity
    {

        /// <summary>
        /// Static state shared by this activity and videoAdapter; it outlives the activity
        /// instance.
        /// </summary>
        public static class AllVideos
        {
            public static List<string> myListPaths;
            public static videoAdapter myAdapter;
            /// <summary>
            /// Set false once a pick succeeds and true on clear; removing single rows does not
            /// change it.
            /// </summary>
            public static bool listsAreEmpty = true;
        }


        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.VideosMenu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    this.Finish();

                    break;

                case Resource.Id.videos_menu_submit_button:
                    // An empty list shows a toast instead of starting a share with no streams.
                    if (AllVideos.myListPaths.ToArray().Length != 0)
                    {
                        Intent sharingIntent = new Intent("android.intent.action.SEND_MULTIPLE");
                        List<Android.OS.IParcelable> UrisToSend = new List<Android.OS.IParcelable>();

                        for (int i = 0; i < AllVideos.myListPaths.ToArray().Length; i++)
                        {
                            File NewFile = new File(AllVideos.myListPaths[i].ToString());
                            UrisToSend.Add(Android.Net.Uri.FromFile(NewFile));
                        }

                        sharingIntent.SetType("video/*");
                        sharingIntent.PutParcelableArrayListExtra(Intent.ExtraStream, UrisToSend);

                        StartActivity(sharingIntent);
                    }
                    else
                    {
                        Toast msg = Toast.MakeText(this, "Nothing to send", ToastLength.Short);
                        msg.SetGravity(GravityFlags.Center, 0, 0);
                        msg.Show();
                    }
                    break;
                default:
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Resolves a content Uri to a filesystem path through the Data column; on any failure it
        /// shows the message as a toast and returns null. The cursor is closed on every path.
        /// </summary>
        public string getRealPathFromURI(Android.Net.Uri contentUri)
        {
            ICursor cursor = null;
            try
            {
                string[] proj = { MediaStore.Images.Media.InterfaceConsts.Data };
                cursor = ContentResolver.Query(contentUri, proj, null, null, null);
                int column_index = cursor.GetColumnIndexOrThrow(Android.Provider.MediaStore.Images.Media.InterfaceConsts.Data);
                // The result of MoveToFirst is not checked; on an empty cursor GetString throws
                // and the catch returns null.
                cursor.MoveToFirst();
                return cursor.GetString(column_index);
            }
            catch (Exception ex)
            {
                Toast.MakeText(ApplicationContext, ex.Message, ToastLength.Long).Show(); return null;
            }
            finally
            {
                if (cursor != null)
                {
                    cursor.Close();
                }
            }
        }



        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.VideosMenu);

            ActionBar.SetBackgroundDrawable(new ColorDrawable(Color.ParseColor("#0099cc")));
            ActionBar.SetIcon(new ColorDrawable(Color.ParseColor("#0099cc")));

            ActionBar.SetDisplayHomeAsUpEnabled(true);

            // Each creation of this activity starts with a fresh empty list, dropping earlier
            // picks.
            AllVideos.myListPaths = new List<string>();
            // The adapter is created after the list exists because its constructor reads
            // myListPaths.
            AllVideos.myAdapter = new videoAdapter(this);

            var codelist = FindViewById<ListView>(Resource.Id.videocodesListView1);

            codelist.Adapter = AllVideos.myAdapter;


            var getVideo = FindViewById<Button>(Resource.Id.Videos);
            // Picks from the external-storage video collection, where the user's videos are.
            Intent VideoGalleryIntent = new Intent(Intent.ActionPick, MediaStore.Video.Media.ExternalContentUri);

            getVideo.Click += delegate
            {
                StartActivityForResult(VideoGalleryIntent, 0);
            };

            var clearList = FindViewById<Button>(Resource.Id.VidButtonClear);
            clearList.Click += delegate
            {
                // Replacing the list rather than clearing it works because the adapter reads
                // AllVideos.myListPaths fresh on every call.
                AllVideos.myListPaths = new List<string>();
                AllVideos.listsAreEmpty = true;
                AllVideos.myAdapter.NotifyDataSetChanged();
            };


        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // -1 is Result.Ok; cancelled picks are ignored.
            if ((int)resultCode == -1)
            {
                File NewFile;


                // A pick whose path can't be read adds nothing; getRealPathFromURI has shown why.
                string realPath = getRealPathFromURI(data.Data);
                if (string.IsNullOrEmpty(realPath))
                {
                    return;
                }
                NewFile = new File(realPath);


                // Duplicates are skipped by path so the same video is never listed or sent twice.
                if (!AllVideos.myListPaths.Contains(NewFile.Path))
                {
                    AllVideos.myListPaths.Add(NewFile.Path);
                    AllVideos.myAdapter.NotifyDataSetChanged();
                }



                NewFile = null;

                AllVideos.listsAreEmpty = false;

            }
        }


    }

    /// <summary>
    /// Adapter for the picked videos; it is also the click listener for every row's delete button.
    /// </summary>
    class videoAdapter : BaseAdapter, View.IOnClickListener
    {
        string[] _string;
        Activity _activity;

        public videoAdapter(Activity activity)
        {
            _activity = activity;
            // _string is a snapshot taken at construction; Count and GetView read the live list
            // instead.
            _string = videoActivity.AllVideos.myListPaths.ToArray();
        }

        public override int Count
        {
            get { return videoActivity.AllVideos.myListPaths.ToArray().Length; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return videoActivity.AllVideos.myListPaths.ToArray().Length;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView ??
                _activity.LayoutInflater.Inflate(
                    Resource.Layout.VideosAdapterLayout,
                    parent, false);

            TextView nameview = view.FindViewById<TextView>(Resource.Id.textname);

            TextView sizeview = view.FindViewById<TextView>(Resource.Id.textsize);

            nameview.SetTextColor(Color.Black);

            ImageView iv = view.FindViewById<ImageView>(Resource.Id.imageView1);

            File f = new File(videoActivity.AllVideos.myListPaths.ToArray()[position]);

            nameview.Text = f.Name;

            sizeview.Text = Math.Round((f.Length() / 1048576.0), 2).ToString() + "MB";



            // A micro thumbnail is generated on the UI thread for each bind, so scrolling
            // re-decodes frames.
            iv.SetImageBitmap(ThumbnailUtils.CreateVideoThumbnail(f.Path, ThumbnailKind.MicroKind));

            var deleteButton = (Android.Widget.Button)view.FindViewById(Resource.Id.deleteVidButton);
            // The path is stored in the button's Tag so OnClick knows which entry to remove
            // regardless of row reuse.
            deleteButton.Tag = f.Path;
            deleteButton.SetOnClickListener(this);
            return view;
        }



        public void OnClick(View v)
        {
            // FindViewById on the clicked view finds the view itself when its id matches, so this
            // reads the clicked button's own Tag. Remove drops the first matching path, and paths
            // are unique here.
            videoActivity.AllVideos.myListPaths.Remove(v.FindViewById(Resource.Id.deleteVidButton).Tag.ToString());
            this.NotifyDataSetChanged();
        }
    }
}
