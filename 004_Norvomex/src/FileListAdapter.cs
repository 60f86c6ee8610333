using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using File = Java.IO.File;

namespace Norvomex
{
	/// <summary>
	/// Lists folder contents with icon, size, a tick box that toggles membership in the shared
	/// added-items list, and a preview button; it handles its own row clicks.
	/// </summary>
	public class FileListAdapter : ArrayAdapter<FileSystemInfo>, View.IOnClickListener
	{
		private readonly Context _context;
		string tag;
		public FileListAdapter(Context context, IList<FileSystemInfo> fsi) : base (context, Resource.Layout.listview_file_with_icon, Android.Resource.Id.Text1, fsi)
		{
			this._context = context;
		}

		public void AddDirectoryContents(IEnumerable<FileSystemInfo> directoryContents)
		{
			Clear ();
			if (directoryContents.Any ()) {
				foreach (var x in directoryContents.ToList ()) {
					// Any entry whose full path contains "usbdrive" in any letter case is left out
					// of the list.
					if (!x.FullName.ToLower ().Contains ("usbdrive".ToLower ())) {
						Add (x); 
					}
				}
				NotifyDataSetChanged ();
			}
			else 
			NotifyDataSetInvalidated();
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			FileSystemInfo fileSystemInfo = GetItem (position);  
			tag = fileSystemInfo.Name;
			View view = convertView;


			FileListRowViewHolder model;

			if (view == null) {
				
				view = _context.GetLayoutInflater ()
					.Inflate(Resource.Layout.listview_file_with_icon, parent,false);
				
				model = new FileListRowViewHolder(view.FindViewById<TextView>(Resource.Id.TextViewOfFile),
					view.FindViewById<ImageView>(Resource.Id.ImageView), 
					view.FindViewById<TextView>(Resource.Id.TextViewSize),
					view.FindViewById<CheckBox>(Resource.Id.checkBox),
					base.Context,
					view.FindViewById<Button>(Resource.Id.preview));
				view.Tag = model; 
			}
			else
			{
				view = convertView;
				model = (FileListRowViewHolder)view.Tag;
			}

			// A path that no longer exists is treated as a file, since IsDirectory returns false
			// for missing entries.
			model.Update(fileSystemInfo, fileSystemInfo.IsDirectory() ? Resource.Drawable.folder :
				Resource.Drawable.file);

			var checkBox = view.FindViewById<CheckBox>(Resource.Id.checkBox);
			// Tick box and preview button carry the full path in Tag; OnClick reads it back as the
			// item key.
			checkBox.Tag = fileSystemInfo.FullName; 
			checkBox.Clickable = true;
			checkBox.SetOnClickListener (this);

			var prvw = view.FindViewById<Button>(Resource.Id.preview);
			prvw.Tag = fileSystemInfo.FullName.ToString ();
			prvw.SetOnClickListener (this);

			return view; 
		}


		//select file on the checked CheckBox button
		public void OnClick(View v)
		{
			// Looks up the tick box under the clicked view; for a tick box click this is the view
			// itself, which is where Tag is read.
			var item = v.FindViewById<CheckBox> (Resource.Id.checkBox);

			switch (v.Id) 
			{
			case Resource.Id.checkBox:
				// Toggle: add the path if absent, remove it if present, then refresh both this
				// list and the added-items list.
				if (!(phoneOrSdCard.addedItems.addeditems.Contains((string)item.Tag))) 
				{
					phoneOrSdCard.addedItems.addeditems.Add ((string)item.Tag);
					phoneOrSdCard.addedItems.fileadapter.NotifyDataSetChanged ();
					this.NotifyDataSetChanged ();
				} else 
				{
					phoneOrSdCard.addedItems.addeditems.Remove ((string)item.Tag);
					this.NotifyDataSetChanged ();
					phoneOrSdCard.addedItems.fileadapter.NotifyDataSetChanged ();
				}
				break;

			case Resource.Id.preview:
				var button = ((View)v.FindViewById<Button> (Resource.Id.preview)).Tag.ToString();
				Intent intent;
				try
				{
					intent = new Intent ();
					intent.SetAction (Intent.ActionView);
					// Without a resolvable extension the type stays null and the viewer is chosen
					// from the file URI alone.
					intent.SetFlags (ActivityFlags.SingleTop); 

					string type = null;
					string extension = MimeTypeMap.GetFileExtensionFromUrl(button);

					if (extension != null)
					{
						type = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
					}

					intent.SetDataAndType (Android.Net.Uri.FromFile (new File(button)), type);

					this._context.StartActivity (intent);
					intent = null;

				}
				catch (System.Exception ex)
				{
					// Any failure, including no app able to open the type, is shown as a short
					// toast instead of crashing.
					Android.Widget.Toast.MakeText (base.Context, "Error. " + ex.Message, ToastLength.Short).Show ();
				}
				finally 
				{
					intent = null; 
				}
				break;
			}
		}
	}

	//provide Model for individual rows with row ViewHolder to implement the ViewHolder pattern. 
	//When we get an item that has been previously inflated, we get a row reference, then use the
	//Tag property to obtain the ViewHolder template and to set non default content on the corresponding widget.
	public class FileListRowViewHolder : Java.Lang.Object
	{
		public Context _con;
		public FileListRowViewHolder(TextView textView, ImageView imageView, TextView sizeTextView,
			                          CheckBox checkBox,Context context, Button prvw)
		{
			TextView = textView;
			ImageView = imageView;
			TextViewSize = sizeTextView;
			CheckBox = checkBox;
			preview_Button = prvw;
			this._con = context;
		}

		public ImageView ImageView { get; private set;}
		public TextView TextView {get; private set;}
		public TextView TextViewSize {get; private set;}
		public CheckBox CheckBox { get; private set; }
		public Button preview_Button {get; private set;}
		public void Update(FileSystemInfo fileName, int fileImageResourceId)
		{
			TextView.Text = fileName.Name;

			//Check if a file or folder
			//if folder Set without preview
			if (!fileName.IsDirectory()) 
			{
				TextViewSize.Text = Math.Round ((new Java.IO.File (fileName.FullName).Length ()) / 1048576.0, 2) + "MB";
				preview_Button.Visibility = ViewStates.Visible;
			}
			else  
			{
				// A folder shows its entry count; ListFiles returns null when the folder cannot be
				// read, which is shown as 0 Items.
				TextViewSize.Text = (new Java.IO.File (fileName.FullName).ListFiles() ?? new Java.IO.File[0]).Length + " Items";
				preview_Button.Visibility = ViewStates.Invisible;
			}

			// Selection colour and tick come from the shared added-items list, so recycled rows
			// reflect the current state on every bind.
			if (phoneOrSdCard.addedItems.addeditems.Contains (fileName.FullName)) 
			{
				TextView.SetTextColor (Android.Graphics.Color.SkyBlue);
				TextViewSize.SetTextColor (Android.Graphics.Color.SkyBlue);
				CheckBox.Checked = true;
			} else 
			{
				TextView.SetTextColor (Android.Graphics.Color.Black);
				TextViewSize.SetTextColor (Android.Graphics.Color.Black);
				CheckBox.Checked = false;
			}
			
			ImageView.SetImageResource(fileImageResourceId);
		}
	}
}
