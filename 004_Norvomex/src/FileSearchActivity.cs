using Android.App;
using Android.Widget;
using Android.OS;
using Android.Content;
using Java.Util.Logging;
using Android.Views;

namespace Norvomex
{
	[Activity(Label = "  Search results",Theme = "@android:style/Theme.Holo.Light.DarkActionBar",MainLauncher = false, Icon = "@drawable/icon")]
	class FileSearchActivity : Android.App.Activity
	{
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			this.MenuInflater.Inflate(Resource.Menu.action_add_onlymenu, menu);

			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId) 
			{
			case Resource.Id.add:
				Finish ();
				break;
			}

			return base.OnOptionsItemSelected(item); 
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState); 
			SetContentView (Resource.Layout.search_results_activity);

			ActionBar.SetBackgroundDrawable (new Android.Graphics.Drawables.ColorDrawable (Android.Graphics.Color.ParseColor ("#0099cc")));
			ActionBar.SetIcon (new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.White));

			// The adapter reads the shared search-result list directly, so it must be filled
			// before this screen opens.
			ListView searchResultsListView = this.FindViewById<ListView>(Resource.Id.search_results);
			FileSearchAdapter filesearchAdapter = new FileSearchAdapter (this);
			searchResultsListView.Adapter = filesearchAdapter;
		}
	}
}
