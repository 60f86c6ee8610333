using System;
using Android.Widget;
using Android.App;
using Android.Graphics;
using Android.Views;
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
	/// Lists the shared search results with the same row layout and the same tick and preview
	/// behaviour as the folder list.
	/// </summary>
	class FileSearchAdapter : BaseAdapter, View.IOnClickListener
	{
		private Android.App.Activity _activity;

		public FileSearchAdapter (Android.App.Activity activity)
		{
			_activity = activity;
		}

		public override int Count
		{
			get 
			{
				// Count and GetView both read the shared list, so it must not change while this
				// list is showing.
				return FileHelperClass.allSearchedFilesPaths.ToArray ().Length;
			}
		}

		public override Java.Lang.Object GetItem (int position)
		{
			return null;
		}

		public override long GetItemId (int position)
		{
			// Every row has the same id, the result count.
			return FileHelperClass.allSearchedFilesPaths.ToArray ().Length;
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			View view = convertView; 
			view = view ?? _activity.LayoutInflater.Inflate (Resource.Layout.listview_file_with_icon, parent, false); 

			TextView sizeTextView = view.FindViewById<TextView> (Resource.Id.TextViewSize);
			TextView textView = view.FindViewById<TextView> (Resource.Id.TextViewOfFile);
			ImageView imageView = view.FindViewById <ImageView>(Resource.Id.ImageView);
			CheckBox checkBox = view.FindViewById<CheckBox> (Resource.Id.checkBox);
			textView.SetTextColor (Android.Graphics.Color.Black);

			Button btnPreview = view.FindViewById<Button> (Resource.Id.preview);
			btnPreview.SetOnClickListener (this);

			// The path may have been removed since the search; a missing file reports size 0 and
			// is shown as a file.
			var file = new Java.IO.File (FileHelperClass.allSearchedFilesPaths.ToArray() [position]);

			btnPreview.Tag = file.Path;
			checkBox.Tag = file.Path;
			textView.Text = file.Name;
			checkBox.Clickable = true;

			if (!file.IsDirectory) 
			{
				sizeTextView.Text = Math.Round((file.Length())/1048576.0,2) + "MB";
				imageView.SetImageResource(Resource.Drawable.file);
				btnPreview.Visibility = ViewStates.Visible;
			}
			else 
			{
				// A folder that cannot be listed, where ListFiles returns null, shows 0 items.
				sizeTextView.Text = (file.ListFiles () ?? new File[0]).Length + " Items";
				imageView.SetImageResource(Resource.Drawable.folder);
				btnPreview.Visibility = ViewStates.Invisible;
			}
				
			checkBox.SetOnClickListener (this);

			// The tick reflects the shared added-items list, keyed by the same path string stored
			// in Tag.
			if (phoneOrSdCard.addedItems.addeditems.Contains (file.Path)) 
			{
				checkBox.Checked = true; 
				return view;
			} else 
			{
				checkBox.Checked = false;
				return view;
			}
		}

		public void OnClick(View v)
		{
			var item = v.FindViewById<CheckBox> (Resource.Id.checkBox);

			switch (v.Id) 
			{
			case Resource.Id.checkBox:
				
				// Same toggle as the folder list: add if absent, remove if present, then refresh
				// both lists.
				if (!(phoneOrSdCard.addedItems.addeditems.Contains((string)item.Tag))) 
				{
					phoneOrSdCard.addedItems.addeditems.Add ((string)item.Tag);
					this.NotifyDataSetChanged ();
					phoneOrSdCard.addedItems.fileadapter.NotifyDataSetChanged ();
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
					intent.SetFlags (ActivityFlags.SingleTop);

					string type = null;
					// Type is resolved from the file extension; unknown extensions leave it null.
					string extension = MimeTypeMap.GetFileExtensionFromUrl(button);

					if (extension != null)
					{
						type = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
					}

					intent.SetDataAndType (Android.Net.Uri.FromFile (new File(button)), type);

					this._activity.StartActivity (intent);
					intent = null; 

				}
				catch (System.Exception ex)
				{
					Toast.MakeText (this._activity, "Error. " + ex.Message, ToastLength.Short).Show ();
				}
				finally 
				{
					intent = null;
				}
				break;
			}
		}
	}
}
