using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Database;
using Android.Hardware;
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
	[Activity(Label = "...         send photos",ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, MainLauncher = false, Icon = "@drawable/icon",Theme="@android:style/Theme.Holo.Light.DarkActionBar")]
	class picturesActivity:Activity
	{
		/// <summary>
		/// Holds the picked image paths for the lifetime of the process. OnCreate and the clear
		/// button reset it.
		/// </summary>
		public static class AllPictures{
			public static List<String> myListPaths;
			public static picturesAdapter myAdapter;
			public static bool listsAreEmpty=true;
		}
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.sendingMenu, menu);
			return base.OnCreateOptionsMenu (menu);
		}
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId) {
			case Android.Resource.Id.Home:
				Finish ();
				break;
			case Resource.Id.sendPictures:
				if (AllPictures.myListPaths.ToArray ().Length != 0) {
					Intent sendViaBluetooth = new Intent (Intent.ActionSendMultiple);
					var uris = new List<IParcelable> ();
					for (int i = 0; i < AllPictures.myListPaths.ToArray ().Length; i++) {
						Java.IO.File file = new Java.IO.File (AllPictures.myListPaths [i].ToString ());
						uris.Add (Android.Net.Uri.FromFile (file));							
					}
					sendViaBluetooth.SetType ("image/*");
					sendViaBluetooth.PutParcelableArrayListExtra (Intent.ExtraStream, uris);
					// Unlike the other screens, this one starts the share directly, without a
					// confirmation dialog.
					StartActivity (sendViaBluetooth);
				} else {
					Toast myToast = Toast.MakeText (this, "Nothing to send" , ToastLength.Short);
					myToast.SetGravity (GravityFlags.Center, 0, 0); myToast.Show ();
				}
				break;
			}
			return base.OnOptionsItemSelected (item);
		}
		/// <summary>
		/// Turns a content Uri from the picker into a file path through the Data column. On any
		/// error it shows the message as a toast and returns null.
		/// </summary>
		public string getRealPathFromURI(Android.Net.Uri contentUri)
		{
			ICursor cursor = null;
			try { 
				string[] proj = { MediaStore.Images.Media.InterfaceConsts.Data };

				cursor = ContentResolver.Query(contentUri, proj, null, null, null);
				int columnIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
				cursor.MoveToFirst();
				return cursor.GetString(columnIndex);
			} catch (Exception e) {
				Android.Widget.Toast.MakeText (ApplicationContext, e.Message, ToastLength.Long).Show ();
			} finally {
				if (cursor != null)
					cursor.Close();
			}
			return null;
		}
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.picturessend);
			ActionBar.SetBackgroundDrawable(new ColorDrawable(Color.ParseColor("#0099cc")));ActionBar.SetIcon(new ColorDrawable(Color.ParseColor("#0099cc")));
			ActionBar.SetDisplayHomeAsUpEnabled(true);	
			AllPictures.myListPaths = new System.Collections.Generic.List<string> ();
			AllPictures.myAdapter = new picturesAdapter (this);
			ListView listView = FindViewById<ListView> (Resource.Id.lstPictures);
			listView.Adapter = AllPictures.myAdapter;
			Button buttonAdd = FindViewById<Button> (Resource.Id.buttonAdd);
			// The pick intent uses the external images collection, where the user's photos are.
			// OnActivityResult handles the chosen item.
			var imageIntent = new Intent (Intent.ActionPick,MediaStore.Images.Media.ExternalContentUri);
			buttonAdd.Click += (sender, e) => StartActivityForResult (imageIntent, 0);
			Button buttonClear = FindViewById<Button> (Resource.Id.buttonClear);
			buttonClear.Click += (sender, e) => {
				AllPictures.myListPaths = new List<string> ();				
				AllPictures.listsAreEmpty = true;
				AllPictures.myAdapter.NotifyDataSetChanged ();
			};
		}
		protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnumAttribute] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// Cancelling the picker returns without a result, so nothing is added.
			if (resultCode != Result.Ok) {
				return;
			}
			// A pick whose path can't be read adds nothing; the lookup has shown why.
			string realPath = getRealPathFromURI (data.Data);
			if (string.IsNullOrEmpty (realPath)) {
				return;
			}
			Java.IO.File existingImagePath = new Java.IO.File (realPath);
			// Adding the same picture twice keeps only one entry.
			if (!AllPictures.myListPaths.Contains (existingImagePath.Path)) {
				AllPictures.myListPaths.Add (existingImagePath.Path);								
			}
			existingImagePath = null;
			AllPictures.myAdapter.NotifyDataSetChanged ();
			AllPictures.listsAreEmpty = false;
		}
	}
	/// <summary>
	/// Extension on string paths. The first decode reads only the dimensions, and the second
	/// decodes the image subsampled.
	/// </summary>
	public static class BitmapHelpers
	{
		public static Bitmap LoadAndResizeBitmap(this string fileName, int width, int height)
		{
			// First we get the the dimensions of the file on disk
			BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
			BitmapFactory.DecodeFile(fileName, options);

			// Next we calculate the ratio that we need to resize the image by
			// in order to fit the requested dimensions.
			int outHeight = options.OutHeight;
			int outWidth = options.OutWidth;
			// The default of 4 applies only when the image already fits within width × height. In
			// that case it is still subsampled.
			int inSampleSize = 4;

			if (outHeight > height || outWidth > width)
			{
				// Scale from the shorter side. For example, 4000×3000 fitted to 70×70 gives
				// 3000/70 = 42. Integer division rounds down.
				inSampleSize = outWidth > outHeight
					? outHeight / height
					: outWidth / width;
			}


			// Now we will load the image and have BitmapFactory resize it for us.
			options.InSampleSize = inSampleSize;
			options.InJustDecodeBounds = false;
			Bitmap resizedBitmap = BitmapFactory.DecodeFile(fileName, options);

			return resizedBitmap;
		}
	}
	/// <summary>
	/// Adapter over AllPictures.myListPaths. It decodes a 70×70 thumbnail for each visible row.
	/// </summary>
	class picturesAdapter:BaseAdapter,View.IOnClickListener
	{
		private string[] _string;
		private Activity _activity;
		public picturesAdapter (Activity activity)
		{
			this._activity = activity;
			_string = picturesActivity.AllPictures.myListPaths.ToArray ();
		} 
		public override int Count{
			get{ return picturesActivity.AllPictures.myListPaths.ToArray().Length; }
		}
		public override Java.Lang.Object GetItem (int position)
		{
			return null;
		}	
		public override long GetItemId (int position)
		{
			return picturesActivity.AllPictures.myListPaths.ToArray().Length;
		}
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var view = convertView ?? _activity.LayoutInflater.Inflate (Resource.Layout.fileItem, parent, false);
			var ticketCode = view.FindViewById<TextView> (Resource.Id.sizeoffile);
			var ticketCode1 = view.FindViewById<TextView> (Resource.Id.sizemb);
			ticketCode.SetTextColor (Color.Black);
			var imageViewOfBrowsing = view.FindViewById<ImageView> (Resource.Id.fileiconImg);		
			File existingImagePath = new File(picturesActivity.AllPictures.myListPaths.ToArray()[position]);
			ticketCode.Text = existingImagePath.Name;
			ticketCode1.Text = (Math.Round (((existingImagePath.Length ()) / 1048576.0), 2)).ToString () + "MB";					      
			// The image is decoded on the UI thread each time a row is bound, and again when a
			// view is recycled.
			imageViewOfBrowsing.SetImageBitmap(BitmapHelpers.LoadAndResizeBitmap (existingImagePath.Path, 70, 70));	
			var removeFileBtn = (Button)view.FindViewById (Resource.Id.removeFileBtn);
			removeFileBtn.Tag = existingImagePath.Path;
			removeFileBtn.SetOnClickListener (this);
			return view;
		}
		public void OnClick(View v) {		
			// The remove button's tag holds the row's path, so removing by value drops the right
			// picture.
			picturesActivity.AllPictures.myListPaths.Remove (v.FindViewById(Resource.Id.removeFileBtn).Tag.ToString ());
			NotifyDataSetChanged ();
		}
	}
}
