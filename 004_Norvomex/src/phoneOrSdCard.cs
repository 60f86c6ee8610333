using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics.Drawables;
using Android.Graphics;
using Java.IO;
using Android.Net;
using Android.Database;
using Android.Provider;

namespace Norvomex
{
	/// <summary>
	/// Collects files and folders in addedItems.addeditems. Folders are expanded into their files
	/// only when the user sends.
	/// </summary>
	[Activity(Label = "...      Browse files ",Theme= "@android:style/Theme.Holo.Light.DarkActionBar")]
	public class phoneOrSdCard:Activity
	{
		/// <summary>
		/// One adapter is shared through addedItems.fileadapter, so other screens can refresh this
		/// list after adding paths.
		/// </summary>
		public class FilesToSendAdapter:BaseAdapter,View.IOnClickListener{
			private string[] _string;
			private Activity _activity;
			public FilesToSendAdapter (Activity activity)
			{
				this._activity = activity;
				_string = addedItems.addeditems.ToArray ();
			} 
			public override int Count{
				get{ return addedItems.addeditems.ToArray().Length; }
			}
			public override Java.Lang.Object GetItem (int position)
			{
				return null;
			}	
			public override long GetItemId (int position)
			{
				return addedItems.addeditems.ToArray().Length;
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{				
				var view = convertView ?? _activity.LayoutInflater.Inflate (Resource.Layout.fileItem, parent, false);
				var ticketCode = view.FindViewById<TextView> (Resource.Id.sizeoffile);
				var ticketCode1 = view.FindViewById<TextView> (Resource.Id.sizemb);
				ticketCode.SetTextColor (Color.Black);
				var imageViewOfBrowsing = view.FindViewById<ImageView> (Resource.Id.fileiconImg);		
				File existingImagePath = new File(addedItems.addeditems.ToArray()[position]);
				ticketCode.Text = existingImagePath.Name;
				// Files show their size. Directories show the count of direct children from
				// ListFiles, which includes hidden entries and subfolders.
				if (!existingImagePath.IsDirectory) {
					ticketCode1.Text = (Math.Round (((existingImagePath.Length ()) / 1048576.0), 2)).ToString () + "MB";					      
					imageViewOfBrowsing.SetImageResource (Resource.Drawable.fileicon);
				} else {
					ticketCode1.Text = (existingImagePath.ListFiles() ?? new File[0]).Length +" Items"; 
					imageViewOfBrowsing.Visibility = ViewStates.Visible;	
					imageViewOfBrowsing.SetImageResource (Resource.Drawable.foldericon);
				}
				var removeFileBtn = (Button)view.FindViewById (Resource.Id.removeFileBtn);
				// The path is kept on the button's tag so OnClick can remove the right entry
				// without knowing the row position.
				removeFileBtn.Tag = existingImagePath.Path;
				removeFileBtn.SetOnClickListener (this);
				return view;
			}
			public void OnClick(View v) {		
				// Removes by path string. If a path was added twice, only its first occurrence is
				// removed.
				addedItems.addeditems.Remove (v.FindViewById(Resource.Id.removeFileBtn).Tag.ToString ());
				NotifyDataSetChanged ();
			}
		}
		/// <summary>
		/// Static state shared with the picker screens, and reset each time this activity is
		/// created.
		/// </summary>
		public static class addedItems{			
			public static List<string> addeditems;	
			public static FilesToSendAdapter fileadapter;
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
				List<Java.IO.File> filesToSend = new List<Java.IO.File> ();
				// Every chosen folder is flattened into individual files, because only files are
				// put in the share intent.
				if (addedItems.addeditems.ToArray ().Length != 0) {
					for (int i = 0; i < addedItems.addeditems.ToArray ().Length; i++) {
						Java.IO.File myPathMaster = new Java.IO.File (addedItems.addeditems.ToArray () [i]);
							if (myPathMaster.IsFile) {								
								filesToSend.Add (myPathMaster);												
							} else {
								// A path that is not a file is taken to be a directory and walked
								// recursively.
								listF (addedItems.addeditems.ToArray () [i], filesToSend);
							}
					}
					Intent sendViaBluetooth = new Intent (Intent.ActionSendMultiple);
					var uris = new List<IParcelable> ();	
					for (int i = 0; i < filesToSend.ToArray ().Length; i++) {
						Java.IO.File file = new Java.IO.File (filesToSend[i].Path.ToString ());
						uris.Add (Android.Net.Uri.FromFile (file));							
					}				
					sendViaBluetooth.SetType ("*/*");
					sendViaBluetooth.PutParcelableArrayListExtra (Intent.ExtraStream, uris);
					string filesText="";
					// The count and the wording use the expanded file list. One folder holding 4
					// files gives "Send 4 files?".
					if (filesToSend.ToArray ().Length > 1) {
						filesText = "files";
					} else {
						filesText = "file";
					}
					AlertDialog.Builder sendDialog = null;
					sendDialog = new AlertDialog.Builder (this);
					sendDialog.SetTitle ("Send Files");	
					sendDialog.SetMessage ("Send "+filesToSend.ToArray ().Length+" "+filesText+"?");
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
					Toast.MakeText (this, "No files to send.", ToastLength.Short).Show ();
				}
				break;
			}
			return base.OnOptionsItemSelected (item);
		}
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.browseFilesPrimeActivity);
			ActionBar.SetIcon(new ColorDrawable(Color.ParseColor("#0099cc")));ActionBar.SetBackgroundDrawable(new ColorDrawable(Color.ParseColor("#0099cc")));
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			addedItems.addeditems = new List<string> ();
			addedItems.fileadapter = new FilesToSendAdapter (this);
			Button buttonSend = FindViewById<Button> (Resource.Id.restartButton);
			ListView listView = FindViewById<ListView> (Resource.Id.lstFiles);
			listView.Adapter = addedItems.fileadapter;
			buttonSend.Click += (sender, e) => {	
				Dialog dialog = new Dialog(this);
				dialog.SetContentView(Resource.Layout.bottomsheet);
				dialog.SetTitle("Select directory");

				Button okk=dialog.FindViewById<Button>(Resource.Id.okYes);
				Button cancel=dialog.FindViewById<Button>(Resource.Id.noNo);
				okk.Click += delegate {

					// "Ok" starts the picker at the primary external storage root. "Cancel" starts
					// it at "/storage/", where other volumes are mounted.
					Browseactivity.directory.directry = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath; 
					Intent gotoPictures = new Intent ();
					gotoPictures.SetClass (this.ApplicationContext, typeof(FilePickerActivity));
					StartActivity (gotoPictures);
					dialog.Dismiss ();
					dialog = null;
				}; 
				cancel.Click += delegate {
					Browseactivity.directory.directry = "/storage/";  
					Intent gotoPictures = new Intent ();
					gotoPictures.SetClass (this.ApplicationContext, typeof(FilePickerActivity));
					StartActivity (gotoPictures);
					dialog.Dismiss ();
					dialog = null;
				};	
					dialog.Show ();
			};
		}
		/// <summary>
		/// Walks a directory depth-first and adds every non-hidden file. Hidden directories are
		/// skipped with all their contents.
		/// </summary>
		public void listF(String directoryName, List<Java.IO.File> files) {
			foreach(Java.IO.File file in new Java.IO.File(directoryName).ListFiles() ?? new Java.IO.File[0])
			{
				if (file.IsFile && file.IsHidden==false) {
					files.Add(file);
				} else if (file.IsDirectory) {
					if(file.IsHidden==false){
						listF(file.AbsolutePath, files);
					}
				}
			}
		}
	}
}
