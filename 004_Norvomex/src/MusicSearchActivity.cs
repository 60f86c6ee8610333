using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Database;
using Android.Provider;
using Android.Net;
using Java.IO;

namespace Norvomex
{
	/// <summary>
	/// Shows the result of the last search submitted from musicActivity. Selection changes here go
	/// into the same selectedItemsPaths list.
	/// </summary>
	[Activity(Label = "   Search results",MainLauncher = false, Icon = "@drawable/icon", Theme = "@android:style/Theme.Holo.Light.DarkActionBar",ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait)]
	class MusicSearchActivity:Activity
	{
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.searchCancel, menu);
			return base.OnCreateOptionsMenu (menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId) {
			case Android.Resource.Id.Home:
				Finish ();
				break;
			// Closing the results screen returns to the full list. That list shows the new
			// selection once it redraws.
			case Resource.Id.cancelSearch:
				Finish ();

				break;
			}
			return base.OnOptionsItemSelected (item);
		}
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.browseFiles);
			ActionBar.SetBackgroundDrawable(new ColorDrawable(Color.ParseColor("#0099cc")));ActionBar.SetIcon(new ColorDrawable(Color.White));
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			ListView listView = FindViewById<ListView> (Resource.Id.lstMusic);		
			MusicSearchAdapter  adapter =new MusicSearchAdapter (this);
			listView.Adapter = adapter;
			// Positions index searchedItemsPaths, not musicPaths, because this list shows only the
			// matches.
			listView.ItemClick += (sender, e) => {
				if (!MusicHelpers.selectedItemsPaths.Contains (MusicHelpers.searchedItemsPaths [e.Position])){

					// Adding and removing act on the shared selection, so a clip picked here is
					// sent from musicActivity's send action.
					MusicHelpers.selectedItemsPaths.Add (MusicHelpers.searchedItemsPaths.ToArray () [e.Position]); }
				else{ MusicHelpers.selectedItemsPaths.Remove (MusicHelpers.searchedItemsPaths.ToArray () [e.Position]);}
				adapter.NotifyDataSetChanged ();
			};
		}
	}
	/// <summary>
	/// Adapter over MusicHelpers.searchedItemsPaths. Like musicAdapter, it reads the static list on
	/// every call.
	/// </summary>
	class MusicSearchAdapter:BaseAdapter {
		private Activity _activity;
		public MusicSearchAdapter (Activity activity)
		{
			this._activity = activity;
		}
		public override int Count{
			get{ return MusicHelpers.searchedItemsPaths.ToArray ().Length; }
		}
		public override Java.Lang.Object GetItem (int position)
		{
			return null;
		}	
		public override long GetItemId (int position)
		{
			return MusicHelpers.searchedItemsPaths.ToArray().Length;
		}
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var view = convertView ?? _activity.LayoutInflater.Inflate (Resource.Layout.browsingItem, parent, false);
			var imageViewOfBrowsing = view.FindViewById<TextView> (Resource.Id.sizeofmusic);		
			var nameOfBrowsing = view.FindViewById<CheckedTextView> (Resource.Id.nameofmusic);	
			nameOfBrowsing.SetTextColor (Color.Black);
			File existingImagePath = new File(MusicHelpers.searchedItemsPaths.ToArray()[position]);
			nameOfBrowsing.Text = existingImagePath.Name;
			imageViewOfBrowsing.Text = (Math.Round (((existingImagePath.Length ()) / 1048576.0), 2)).ToString () + "MB";
			// Compares the full path, because selectedItemsPaths stores the same path strings that
			// musicPaths holds.
			if (MusicHelpers.selectedItemsPaths.Contains (existingImagePath.Path)) {

				nameOfBrowsing.Checked = true;
				return view;
			}
			nameOfBrowsing.Checked = false;
			return view;
		}
	}
}
