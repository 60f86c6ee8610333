using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Norvomex
{
	[Activity(Label = "...", Theme = "@android:style/Theme.Holo.Light.DarkActionBar")]
	public class HintActivity:Activity
	{
		public override bool OnMenuItemSelected(int featureId, IMenuItem item)
		{
			switch (item.ItemId)
			{
			case Android.Resource.Id.Home: 
				Finish(); 
				break;
			}
			return base.OnMenuItemSelected(featureId, item);
		}
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.hints);
			// Icon is set to the action bar colour, so it blends into the bar.
			this.ActionBar.SetBackgroundDrawable(new ColorDrawable(Color.ParseColor("#0099CC")));
			this.ActionBar.SetDisplayHomeAsUpEnabled(true);
			this.ActionBar.SetIcon(new ColorDrawable (Color.ParseColor("#0099CC")));

			// Steps are set in code, not in a resource, so changing the wording means editing this
			// string.
			this.FindViewById<TextView>(Resource.Id.txtvHints).Text = "To start sharing files via WiFi Direct, do as follows:\n\n" +
				"1.Open \"Settings\".\n\n" +
				"2.Make sure WiFi is enabled, then tap it. " + "\n\n" +
				"3.Tap Wi - Fi Direct button on the bottom right or on the options menu. " +
				"\n\n4.The device starts scanning for nearby devices which are connected to the same WiFi network. " +
				"\n\n5.Now, do the mentioned steps for the other device, so they can find each other. " +
				"\n\n6.On the list of Available Devices, tap the name of the second device. "
				+ "\n\n7.Confirm the connection on the second device. " +
				"\n\n8.Both devices are connected and the WiFi Direct icon appears on the notification bar. " +
				"\n\n9.Now open this app, select the item(s) you would like to share, tap the Share icon, and select WiFi Direct. "
				+ "\n\n10.Select the device(s) to be shared, and then Sharing process starts";
		}
	}
}
