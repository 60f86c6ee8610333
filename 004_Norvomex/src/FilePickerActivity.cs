using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Android.Graphics.Drawables;
using Java.IO;
using Android.Provider;
using Android.Database;
using Java.Lang;
using Thread = Java.Lang.Thread;

namespace Norvomex
{
	[Activity(Label= "Add files",Theme = "@android:style/Theme.Holo.Light.DarkActionBar",MainLauncher = false, WindowSoftInputMode = SoftInput.AdjustPan, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class FilePickerActivity : FragmentActivity
	{
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.actionmenu, menu);

			return base.OnCreateOptionsMenu(menu);
		}

		/// <summary>
		/// Queries the media store for every external file path and stores them in the shared
		/// all-files list.
		/// </summary>
		public void GetAllFiles() 
		{
			ContentResolver cr = ContentResolver; 
			var uri = MediaStore.Files.GetContentUri ( "external" ); 
			string[] projection = { MediaStore.MediaColumns.Data};
			ICursor cursor = cr.Query ( uri, projection, null, null, null ); 
			var list = new List<string>();

			try {
			if (cursor != null && cursor.MoveToFirst () ) {
				do {
					var pathColumn = cursor.GetColumnIndex ( Android.Provider.MediaStore.MediaColumns.Data );
					var path = cursor.GetString(pathColumn);
					// An entry is kept unless it both starts with "." and contains "nomedia", so
					// most paths pass.
					if (!path.StartsWith( "." ) || !(path.ToLower ().Contains ( "nomedia" ))) {
						list.Add (path);
					}
				} while ( cursor.MoveToNext () );
			} 
			} finally {
				// Closed only when the query returned a cursor.
				if (cursor != null) {
					cursor.Close (); 
				}
			}
			FileHelperClass.allFilesPaths = list.ToList (); 
		}

		public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
		{
			switch (item.ItemId) 
			{
			case Android.Resource.Id.Home: 
				Finish (); 
				break;
			case Resource.Id.Devices:
				Finish ();
				break;

			case Resource.Id.search:
				AlertDialog.Builder alert = new AlertDialog.Builder (this);
				var editText = new EditText (this);
				editText.SetSingleLine (true);

				alert.SetTitle ("Search all files");
				alert.SetView(editText);
				alert.SetPositiveButton ("Go", (e, i) => 
				{
					ProgressDialog progress = new ProgressDialog(this);
					progress.Indeterminate = true;
					progress.SetProgressStyle (ProgressDialogStyle.Spinner);
					progress.SetMessage ("Searching...");
					progress.SetCancelable (false);
					// The spinner shows only for non-empty text; empty text starts the thread,
					// which then does nothing and leaves the dialog open.
					if (editText.Text != "")
					{
						progress.Show();
					}

					new Thread(() => 
					{
						if (editText.Text != "")
						{
							// The media store is queried only when the cached list is empty;
							// OnCreate clears it, so each visit to this screen scans once.
							if (FileHelperClass.allFilesPaths.ToArray().Length < 1)
							{
								//Create all files list
								GetAllFiles();
							}

							FileHelperClass.allSearchedFilesPaths = new List<string>();

							foreach (var path in FileHelperClass.allFilesPaths) 
							{
								var file =  new Java.IO.File (path);
								// Matches on the file name, case-insensitive, with the search text
								// trimmed; hidden files are skipped.
								if (file.Name.ToLower ().Contains (editText.Text.ToLower ().Trim()) && !file.IsHidden) 
								{
									FileHelperClass.allSearchedFilesPaths.Add (file.Path); 						
								}
							}
							//On the ui thread
							RunOnUiThread (() =>
								{
									//Load the search activity list
									Intent intent = new Intent ();
									intent.SetClass (ApplicationContext, typeof(FileSearchActivity));
									StartActivity (intent); 
									progress.Dismiss (); 
									alert.Dispose ();
									alert = null;
									editText = null;
								});
						}
					}).Start ();
				});

				alert.SetNegativeButton ("Cancel", (e, i) => 
				{
					alert.Dispose ();
					alert = null;
					editText = null;
				});

				alert.Show ();
				break;
			}

			return base.OnOptionsItemSelected(item); 
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			this.SetContentView (Resource.Layout.fragment_pane_add_files_with_icon);

			this.ActionBar.SetBackgroundDrawable (new ColorDrawable (Android.Graphics.Color.ParseColor ("#0099cc")));
			this.ActionBar.SetIcon (new ColorDrawable(Android.Graphics.Color.Transparent));
			this.ActionBar.SetDisplayHomeAsUpEnabled (true);
			//Clear picker lists before picker refresh
			FileHelperClass.allFilesPaths = new List<string> ();
			FileHelperClass.allSearchedFilesPaths = new List<string> ();
		}
	}
}
