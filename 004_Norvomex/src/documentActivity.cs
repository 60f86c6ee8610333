using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;

namespace Norvomex
{
	/// <summary>
	/// Lists the document files of the media store through docAdapter. Typing in the search box
	/// filters the list; submitting opens SearchActivity on the matches. Tapping a row toggles
	/// its path in SelectedItemsPaths, and send shares the selection.
	/// </summary>
	[Activity (Label = "       Share documents", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@android:style/Theme.Holo.Light.DarkActionBar")]
	class documentActivity : Activity
	{
		/// <summary>
		/// Static state shared with docAdapter and SearchActivity, reset each time this activity is
		/// created.
		/// </summary>
		public static class AllDocuments
		{
			public static List<string> DocumentsPathsContainer;
			public static List<string> SelectedItemsPaths;
			public static List<string> searchedItemsPaths;
			public static docAdapter documentAdapter;
		}

		static readonly string[] documentExtensions = { ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".txt", ".rtf", ".odt" };

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate (Resource.Xml.searchAndShare, menu);
			IMenuItem item = menu.FindItem (Resource.Id.searchnShareSearch);
			var searchView = (SearchView)item.ActionView;
			searchView.SetQueryHint ("search Documents");
			searchView.QueryTextChange += (sender, args) => AllDocuments.documentAdapter.Filter.InvokeFilter (args.NewText);
			searchView.QueryTextSubmit += (sender, args) => {
				// The results screen shows what the filter matched.
				AllDocuments.searchedItemsPaths = AllDocuments.documentAdapter.MatchItems.ToList ();
				Intent gotoSearch = new Intent ();
				gotoSearch.SetClass (this.ApplicationContext, typeof(SearchActivity));
				StartActivity (gotoSearch);
			};
			return base.OnCreateOptionsMenu (menu);
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId) {
			case Android.Resource.Id.Home:
				Finish ();
				break;
			case Resource.Id.searchnShareShare:
				if (AllDocuments.SelectedItemsPaths.Count != 0) {
					Intent sendViaBluetooth = new Intent (Intent.ActionSendMultiple);
					var uris = new List<IParcelable> ();
					foreach (var path in AllDocuments.SelectedItemsPaths) {
						uris.Add (Android.Net.Uri.FromFile (new Java.IO.File (path)));
					}
					sendViaBluetooth.SetType ("*/*");
					sendViaBluetooth.PutParcelableArrayListExtra (Intent.ExtraStream, uris);
					AlertDialog.Builder sendDialog = new AlertDialog.Builder (this);
					sendDialog.SetTitle ("Send Documents");
					sendDialog.SetMessage ("Send " + uris.Count + " " + (uris.Count > 1 ? "documents" : "document") + "?");
					sendDialog.SetPositiveButton ("Yes, send", (e, i) => StartActivity (sendViaBluetooth));
					sendDialog.SetNegativeButton ("No, cancel", (e, i) => { });
					sendDialog.Show ();
				} else {
					Toast.MakeText (this, "Nothing to send.", ToastLength.Short).Show ();
				}
				break;
			}
			return base.OnOptionsItemSelected (item);
		}

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.browserListview);
			ActionBar.SetDisplayHomeAsUpEnabled (true);
			ActionBar.SetBackgroundDrawable (new ColorDrawable (Color.ParseColor ("#0099cc")));
			ActionBar.SetIcon (new ColorDrawable (Color.ParseColor ("#0099cc")));
			AllDocuments.DocumentsPathsContainer = new List<string> ();
			AllDocuments.SelectedItemsPaths = new List<string> ();
			AllDocuments.searchedItemsPaths = new List<string> ();
			ListView listView = FindViewById<ListView> (Resource.Id.listView1);
			ProgressDialog progress = new ProgressDialog (this);
			progress.Indeterminate = true;
			progress.SetProgressStyle (ProgressDialogStyle.Spinner);
			progress.SetMessage ("Reading documents...");
			progress.SetCancelable (false);
			progress.Show ();
			new Java.Lang.Thread (() => {
				string[] projection = { MediaStore.MediaColumns.Data };
				var cursor = ContentResolver.Query (MediaStore.Files.GetContentUri ("external"), projection, null, null, null);
				var documents = new List<string> ();
				if (cursor != null) {
					int pathIndex = cursor.GetColumnIndex (MediaStore.MediaColumns.Data);
					if (cursor.MoveToFirst ()) {
						do {
							var path = cursor.GetString (pathIndex);
							if (documentExtensions.Contains (System.IO.Path.GetExtension (path).ToLower ())) {
								documents.Add (path);
							}
						} while (cursor.MoveToNext ());
					}
					cursor.Close ();
				}
				// docAdapter sizes its list from the container when it is built, so the container is
				// filled first.
				AllDocuments.DocumentsPathsContainer = documents;
				RunOnUiThread (() => {
					AllDocuments.documentAdapter = new docAdapter (this);
					listView.Adapter = AllDocuments.documentAdapter;
					progress.Dismiss ();
				});
			}).Start ();
			// Positions index the adapter's current matches, which the search filter may narrow.
			listView.ItemClick += (sender, e) => {
				var path = AllDocuments.documentAdapter.MatchItems [e.Position];
				if (!AllDocuments.SelectedItemsPaths.Contains (path)) {
					AllDocuments.SelectedItemsPaths.Add (path);
				} else {
					AllDocuments.SelectedItemsPaths.Remove (path);
				}
				AllDocuments.documentAdapter.NotifyDataSetChanged ();
			};
		}
	}
}
