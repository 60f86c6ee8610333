using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Java.Net;
using Android.Content;
using Android.Media;
using Android.Media.Projection;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
namespace Norvomex
{
	/// <summary>
	/// Portrait only, so the activity is not rebuilt on rotation, which would reset the shared path
	/// lists that OnCreate clears.
	/// </summary>
	[Activity (Label = "       Share audio" ,MainLauncher = false, Icon = "@drawable/icon",ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait,Theme="@android:style/Theme.Holo.Light.DarkActionBar")]
	class musicActivity:Activity
	{		
		SearchView searchView;
		/// <summary>
		/// Builds the search box. A submitted query fills MusicHelpers.searchedItemsPaths and opens
		/// MusicSearchActivity, which reads that static list instead of getting it through the
		/// intent.
		/// </summary>
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.musicmenu, menu);
			IMenuItem item = menu.FindItem (Resource.Id.audiosearch);
			searchView = (SearchView)item.ActionView;
			searchView.SetQueryHint ("search Audio");
			searchView.Close += (sender, args) => {
			};
			searchView.QueryTextSubmit += (sender, args) => {
				// Start a fresh list on each submit so results from an earlier query don't carry
				// over into the new one.
				MusicHelpers.searchedItemsPaths = new List<string> ();
				for (int i = 0; i < MusicHelpers.musicPaths.ToArray ().Length; i++) {
					string path = MusicHelpers.musicPaths [i];
					// The path is lowercased and compared with both case forms of the query, with
					// trailing whitespace trimmed. A query of "Rock " therefore matches
					// ".../rock.mp3".
					if(path.ToLower().Contains(args.Query.ToUpper().TrimEnd())||path.ToLower().Contains(args.Query.ToLower().TrimEnd())){
						MusicHelpers.searchedItemsPaths.Add(path);	
					}
				}
				Intent gotoPictures = new Intent ();
				// No extras are passed. The search screen relies on searchedItemsPaths already
				// being filled just above.
				gotoPictures.SetClass (this.ApplicationContext, typeof(MusicSearchActivity));
				StartActivity (gotoPictures);
				// Clearing the text and collapsing the action view leaves the search box empty
				// when the user comes back.
				searchView.SetQuery ("", false);
				item.CollapseActionView ();
			};
			return base.OnCreateOptionsMenu (menu);
		}
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId) {
			case Android.Resource.Id.Home:
				Finish ();
				break;
			case Resource.Id.sendMusic:
				// With an empty selection the app shows a toast and builds no share intent.
				if (MusicHelpers.selectedItemsPaths.ToArray ().Length != 0) {
					// All selected clips go out in one ACTION_SEND_MULTIPLE intent, so the system
					// share screen handles the whole selection in a single step.
					Intent sendViaBluetooth = new Intent (Intent.ActionSendMultiple);
					var uris = new List<IParcelable> ();
					for (int i = 0; i < MusicHelpers.selectedItemsPaths.ToArray ().Length; i++) {
						Java.IO.File file = new Java.IO.File (MusicHelpers.selectedItemsPaths [i].ToString ());
						uris.Add (Android.Net.Uri.FromFile (file));							
					}
					sendViaBluetooth.SetType ("audio/*");
					sendViaBluetooth.PutParcelableArrayListExtra (Intent.ExtraStream, uris);
					string filesText = "";
					// Picks singular or plural wording for the dialog. For example, 1 gives "Send
					// 1 audio clip?" and 3 gives "Send 3 audio clips?".
					if (MusicHelpers.selectedItemsPaths.ToArray ().Length > 1) {
						filesText = "audio clips";
					} else {
						filesText = "audio clip";
					}
					AlertDialog.Builder sendDialog = null;
					sendDialog = new AlertDialog.Builder (this);
					sendDialog.SetTitle ("Send Audio");	
					sendDialog.SetMessage ("Send " + MusicHelpers.selectedItemsPaths.ToArray ().Length + " " + filesText + "?");
					// The share screen opens only after the user confirms. Either button drops the
					// builder.
					sendDialog.SetPositiveButton ("Yes, send", delegate(object e, DialogClickEventArgs i) {
						StartActivity (sendViaBluetooth);
						sendDialog.Dispose ();
						sendDialog = null;
					});

					sendDialog.SetNegativeButton ("No, cancel", delegate(object e, DialogClickEventArgs i) {
						sendDialog.Dispose ();
						sendDialog = null;
					});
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
			SetContentView (Resource.Layout.browseFiles);
			ActionBar.SetDisplayHomeAsUpEnabled(true);	
			ActionBar.SetBackgroundDrawable(new ColorDrawable(Color.ParseColor("#0099cc")));ActionBar.SetIcon(new ColorDrawable(Color.ParseColor("#0099cc")));
			// Resets all three shared lists whenever this screen is created, so the selection and
			// search results start empty.
			MusicHelpers.musicPaths = new List<string> ();	MusicHelpers.selectedItemsPaths = new List<string> ();MusicHelpers.searchedItemsPaths = new List<string> ();
			ListView listView = FindViewById<ListView> (Resource.Id.lstMusic);
			musicAdapter _adapter = null;
			// Not cancelable, so the user can't use the list until the background query finishes
			// and the adapter is set.
			ProgressDialog progress = new ProgressDialog (this);
			progress.Indeterminate = true;
			progress.SetProgressStyle (ProgressDialogStyle.Spinner);
			progress.SetMessage ("Processing...");
			progress.SetCancelable (false);
			progress.Show ();
			// The MediaStore query and the File objects are built off the UI thread. Only the
			// adapter assignment is posted back with RunOnUiThread.
			new Java.Lang.Thread (new Java.Lang.Runnable (() => {						
				//get external path
				var uri = global::Android.Provider.MediaStore.Audio.Media.GetContentUri("external");

				//select _DATA column, which contains the path to the audio file
				string[] selection ={
					global::Android.Provider.MediaStore.Audio.Media.InterfaceConsts.Data
				};
				string orderBy = null;
				string[] myStringArray = null;

				//query the external storage, passing a null selection to prevent Where clause usage.
				//this means you have to filter the extracted records manually
				var query = ContentResolver.Query(uri, selection, null, myStringArray, orderBy);

				// Gets one entry per MediaStore row, in the order the cursor returns them, so a
				// list position maps straight to an index here.
				List<string> results = new List<string>();

				if (query != null)
				{
					if (query.MoveToFirst())
					{
						do
						{
							//_data is the full path to the file including filename and extension
							int pathIndex = query.GetColumnIndex(MediaStore.Audio.Media.InterfaceConsts.Data);
							results.Add(query.GetString(pathIndex));       
						}
						while (query.MoveToNext());
					} 
					//free the cursor
					query.Close();
				}
				string[] resultsArray = results.ToArray();
				File[] myFileslist = new File[resultsArray.Length];
				for (int i = 0; i < resultsArray.Length; i++) {
					myFileslist [i] = new File (resultsArray [i]);
				}
				// Replaces musicPaths only once the query is complete. The adapter is created
				// afterwards, so Count reads the full list.
				MusicHelpers.musicPaths = resultsArray.ToList();
				RunOnUiThread (() => {
					_adapter = new musicAdapter (this);
					listView.Adapter = _adapter;
					progress.Dismiss ();
				});			
			})).Start ();			
			// Tapping a row toggles its path in and out of the selection. A path is stored at most
			// once.
			listView.ItemClick += (sender, e) => {
				try {
					// If a tap lands before the background load has set the adapter, _adapter is
					// still null and the catch below ignores the tap.
					if (!MusicHelpers.selectedItemsPaths.Contains (MusicHelpers.musicPaths [e.Position])) {

						MusicHelpers.selectedItemsPaths.Add (MusicHelpers.musicPaths [e.Position]);

					} else {
						MusicHelpers.selectedItemsPaths.Remove (MusicHelpers.musicPaths [e.Position]);
					}
					_adapter.NotifyDataSetChanged ();
				} catch (Exception) {
				}
			};
		}
	}
	/// <summary>
	/// List adapter over MusicHelpers.musicPaths. It keeps no copy of its own, so
	/// NotifyDataSetChanged always shows the current static list.
	/// </summary>
	class musicAdapter:BaseAdapter 
	{
		private Activity _activity;
		public musicAdapter (Activity activity)
		{
			this._activity = activity;
		}
		public override int Count{
			get{ return MusicHelpers.musicPaths.ToArray ().Length; }
		}
		public override Java.Lang.Object GetItem (int position)
		{
			return null;
		}	
		public override long GetItemId (int position)
		{
			return MusicHelpers.musicPaths.ToArray ().Length;
		}
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var view = convertView ?? _activity.LayoutInflater.Inflate (Resource.Layout.browsingItem, parent, false);
			var imageViewOfBrowsing = view.FindViewById<TextView> (Resource.Id.sizeofmusic);
			var nameOfBrowsing = view.FindViewById<CheckedTextView> (Resource.Id.nameofmusic);
			File existingImagePath = new File(MusicHelpers.musicPaths [position]);
			nameOfBrowsing.Text = existingImagePath.Name;
			// The length in bytes is divided by 1048576 and rounded to two decimals, then
			// shown with an "MB" suffix.
			imageViewOfBrowsing.Text = (Math.Round (((existingImagePath.Length ()) / 1048576.0), 2)).ToString () + "MB";
			// The check mark follows selectedItemsPaths. Recycled views get it set explicitly both
			// ways, so an old state is not carried into a new row.
			if (MusicHelpers.selectedItemsPaths.Contains (existingImagePath.Path.ToString ())) {
				nameOfBrowsing.Checked = true;
			}
			else {
				nameOfBrowsing.Checked = false;
				view.SetBackgroundColor(Color.White);
				nameOfBrowsing.SetTextColor(Color.Black);
			}
			return view;
		}
	}
}
