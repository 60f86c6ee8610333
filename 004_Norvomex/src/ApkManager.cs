/*
 * Lists the installed packages with their label, icon and APK size, lets the user tick entries,
 * and shares the ticked APK files through a send-multiple intent after a confirmation dialog.
 * OnCreate shows a spinner, fills the static arrays in ad on a background Java thread, then on the
 * UI thread binds a fresh adapter that reads those arrays by position. Item clicks toggle an APK
 * path in ad.selectedApk and refresh the list, and the send menu item reads that same list. The
 * label, icon, path and size arrays are built from one package list, so index i refers to the same
 * package in each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Java.IO;
using Android.Net;



namespace Norvomex
{
    [Activity(Label = "Share apps", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@android:style/Theme.Holo.Light.DarkActionBar")]
    public class AppsAndGamesActivity : Activity
    {
        /// <summary>
        /// Static state shared by the activity, the background loader and the adapter; because it
        /// is static it outlives any single activity instance.
        /// </summary>
        public static class ad
        {
            /// <summary>
            /// Application labels by package position; an entry stays null when its label lookup
            /// threw.
            /// </summary>
            public static string[] adp;
            public static Drawable[] appIcon;

            public static string[] apkPaths;
            /// <summary>
            /// APK sizes in megabytes, rounded to two decimals, aligned with apkPaths.
            /// </summary>
            public static double[] apkSize;
            /// <summary>
            /// Set true once loading finishes, but the UI-thread callback in OnCreate resets it to
            /// false, so each new OnCreate reads the packages again.
            /// </summary>
            public static bool listsPopulated;
            /// <summary>
            /// Holds the source-dir paths of ticked packages; OnCreate replaces it with an empty
            /// list, so selections do not carry into a new activity instance.
            /// </summary>
            public static List<string> selectedApk;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Layout.MenuShare, menu);
            return base.OnCreateOptionsMenu(menu);
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    break;
                case Resource.Id.sendMenu:
                    // With nothing ticked only a centred toast is shown and no intent is built.
                    if (ad.selectedApk.ToArray().Length > 0)
                    {
                        // The intent is prepared here but started only from the dialog's positive
                        // button.
                        Intent sendViaBluetooth = new Intent(Intent.ActionSendMultiple);
                        var from = new List<IParcelable>();
                        for (int i = 0; i < ad.selectedApk.ToArray().Length; i++)
                        {
                            var file = new Java.IO.File(ad.selectedApk[i]);                            
                            // Each selected path becomes a file Uri in the parcelable list sent as
                            // the stream extra.
                            from.Add(Android.Net.Uri.FromFile(file));
                        }
                        sendViaBluetooth.SetType("application/vnd.android.package-archive");
                        sendViaBluetooth.PutParcelableArrayListExtra(Intent.ExtraStream, from);
                        // Picks singular or plural for the prompt, e.g. three ticked paths give
                        // "Send 3 apps?".
                        string messageText = "";
                        if (ad.selectedApk.ToArray().Length > 1)
                        {
                            messageText = "apps";
                        }
                        else
                        {
                            messageText = "app";
                        }
                        AlertDialog.Builder sendDialog = null;
                        sendDialog = new AlertDialog.Builder(this);
                        sendDialog.SetTitle("Send App(s)");
                        sendDialog.SetMessage("Send " + ad.selectedApk.ToArray().Length + " " + messageText + "?");
                        sendDialog.SetPositiveButton("Yes, send", (e, i) =>
                        {

                            StartActivity(sendViaBluetooth);
                            // Each button handler disposes the builder and clears the captured
                            // variable after acting.
                            sendDialog.Dispose();
                            sendDialog = null;


                        });
                        sendDialog.SetNegativeButton("No, cancel", (e, i) =>
                        {
                            sendDialog.Dispose();
                            sendDialog = null;

                        });
                        sendDialog.Show();
                    }
                    else
                    {
                        Toast info = Toast.MakeText(this, "Nothing to send.", ToastLength.Short);
                        info.SetGravity(Android.Views.GravityFlags.Center, 0, 0);
                        info.Show();
                    }
                    break;



            }//sw


            // Every item, handled or not, still passes through to the base implementation.
            return base.OnOptionsItemSelected(item);
        }//opt
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your application here
            SetContentView(Resource.Layout.ListviewLayout);

            ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.SetIcon(new ColorDrawable(Color.ParseColor("#0099cc")));

            // Starts each activity instance with an empty selection before any click can add to
            // it.
            ad.selectedApk = new List<string>();
            ListView listview = FindViewById<ListView>(Resource.Id.listView1);
            ActionBar.SetBackgroundDrawable(new ColorDrawable(Color.ParseColor("#0099cc")));

            // Not cancelable, so the list cannot be used until the finally block dismisses it.
            ProgressDialog progress = new ProgressDialog(this);
            progress.Indeterminate = true;
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.SetMessage("Reading apps...");
            progress.SetCancelable(false);
            progress.Show();
            // Declared here so the click handler below captures this variable; the UI-thread
            // callback later assigns a new adapter to it, and the handler then refreshes that new
            // one.
            appsAndGamesAdapter myAdapter = new appsAndGamesAdapter(this);
            new Java.Lang.Thread(new Java.Lang.Runnable(() =>
            {
                try
                {
                    if (!ad.listsPopulated)
                    {
                        PackageManager packageManager = PackageManager;
                        var applicationInfo = ApplicationInfo;

                        // Flag 0 asks for no extra package details; only name and ApplicationInfo
                        // are used.
                        var packages = packageManager.GetInstalledPackages(0);
                        string[] packs = new string[packages.Count];
                        string[] sources = new string[packages.Count];
                        Drawable[] icons = new Drawable[packages.Count];

                        for (int i = 0; i < packages.Count; i++)
                        {
                            packs[i] = packages[i].PackageName.ToString();
                            sources[i] = packages[i].ApplicationInfo.SourceDir;
                        }// for

                        // Left null where GetApplicationLabel throws, which keeps labels aligned
                        // with paths and icons.
                        String[] items = new String[packs.Length];

                        ad.apkPaths = sources;
                        for (int i = 0; i < packs.Length; i++)
                        {
                            try
                            {
                                var ai = PackageManager.GetApplicationInfo(packs[i], 0);
                                items[i] = PackageManager.GetApplicationLabel(ai);
                            }
                            catch (Exception)
                            {
                                //  continue
                            }// catch
                        }//for

                        ad.adp = items;

                        for (int i = 0; i < packs.Length; i++)
                        {
                            try
                            {
                                icons[i] = PackageManager.GetApplicationIcon(packs[i]);
                            }
                            catch (Exception)
                            {
                                //  continue
                            }// catch
                        }//for

                        ad.appIcon = icons;
                        ad.listsPopulated = true;
                        // Size is bytes divided by 1048576 and rounded to two places, e.g.
                        // 1,572,864 bytes gives 1.5 and 5,242,880 gives 5.
                        ad.apkSize = new double[ad.apkPaths.Length];
                        for (int i = 0; i < ad.apkPaths.Length; i++)
                        {
                            var file = new Java.IO.File(ad.apkPaths[i]);
                            ad.apkSize[i] = System.Math.Round((file.Length() / (1048576.0)), 2);

                        }
                    }//if
                }
                catch (Exception)
                {
                    // Any arrays already assigned to ad before the failure remain in place.
                    ad.listsPopulated = false;
                }
                finally
                {
                    // Runs whether loading succeeded or threw; views and the dialog are touched
                    // only on the UI thread, never from the worker thread.
                    RunOnUiThread(() =>
                    {
                        ad.listsPopulated = false;
                        progress.Dismiss();
                        myAdapter = new appsAndGamesAdapter(this);
                        listview.Adapter = myAdapter;



                    });

                }// finally
            })).Start();

            // Clicking toggles by path value: a path already in the list is removed, otherwise it
            // is added, and the list is redrawn so the check marks follow.
            listview.ItemClick += delegate(object sender, AdapterView.ItemClickEventArgs e)
            {

                if (ad.selectedApk.Contains(ad.apkPaths[e.Position]))
                {
                    ad.selectedApk.Remove(ad.apkPaths[e.Position]);
                }

                else
                {
                    ad.selectedApk.Add(ad.apkPaths[e.Position]);
                }
                myAdapter.NotifyDataSetChanged();

            };
        }



    }//clas

    /// <summary>
    /// Binds one row per label: the label array is captured when the adapter is built, while icons,
    /// sizes, paths and selection are read live from ad at each bind.
    /// </summary>
    class appsAndGamesAdapter : BaseAdapter
    {

        string[] _string;
        Activity _activity;

        public appsAndGamesAdapter(Activity activity)
        {
            _activity = activity;
            fillFiles();
        }
        private void fillFiles()
        {
            _string = AppsAndGamesActivity.ad.adp;

        }
        #region implemented abstract members of BaseAdapter

        public override int Count
        {
            get
            {
                // Row count is the label array's length, which matches the other ad arrays built
                // in the same pass.
                return _string.Length;

            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            // Returns the label count for every position rather than a per-row id.
            return _string.Length;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Reuses a recycled row when one is supplied, otherwise inflates a new one without
            // attaching it to the parent.
            View view = convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.listviewItems, parent, false);

            TextView sizeText = view.FindViewById<TextView>(Resource.Id.textView_docSize);

            CheckedTextView textView = view.FindViewById<CheckedTextView>(Resource.Id.checkedTextView1);
            textView.SetTextColor(Color.Black);

            ImageView imageView = view.FindViewById<ImageView>(Resource.Id.ListimageView1);

            imageView.SetImageDrawable(AppsAndGamesActivity.ad.appIcon[position]);

            textView.Text = _string[position];
            sizeText.Text = "Apk Size: " + AppsAndGamesActivity.ad.apkSize[position].ToString() + "MB";

            // The check state is recomputed from selectedApk on every bind, so a recycled row
            // never keeps a previous row's tick; the unticked branch also resets the background
            // and text colour.
            if (AppsAndGamesActivity.ad.selectedApk.Contains(AppsAndGamesActivity.ad.apkPaths[position]))
            {
                textView.Checked = true;
            }
            else
            {
                textView.Checked = false;
                view.SetBackgroundColor(Color.White);
                textView.SetTextColor(Color.Black);
            }
            return view;
        }





        #endregion
    }
}
