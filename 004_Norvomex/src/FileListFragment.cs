using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

namespace Norvomex
{
	/// <summary>
	/// The folder list of FilePickerActivity (layout fragment_pane_add_files_with_icon): shows the
	/// visible entries of Browseactivity.directory.directry through FileListAdapter, opens a
	/// folder when its row is tapped, and lists the current folder again on resume.
	/// </summary>
	public class FileListFragment : ListFragment
	{
		private FileListAdapter _adapter;
		private DirectoryInfo _directory;

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			_adapter = new FileListAdapter (Activity, new FileSystemInfo[0]);
			ListAdapter = _adapter;
		}

		public override void OnListItemClick (ListView l, View v, int position, long id)
		{
			var fileSystemInfo = _adapter.GetItem (position);
			if (fileSystemInfo.IsDirectory ()) {
				RefreshFilesList (fileSystemInfo.FullName);
			}
			base.OnListItemClick (l, v, position, id);
		}

		public override void OnResume ()
		{
			base.OnResume ();
			RefreshFilesList (_directory == null ? Browseactivity.directory.directry : _directory.FullName);
		}

		public void RefreshFilesList (string directory)
		{
			var dir = new DirectoryInfo (directory);
			List<FileSystemInfo> visibleThings;
			try {
				visibleThings = dir.GetFileSystemInfos ().Where (item => item.IsVisible ()).OrderBy (item => item.Name).ToList ();
			} catch (Exception ex) {
				Toast.MakeText (Activity, "Problem retrieving contents of " + directory + ": " + ex.Message, ToastLength.Long).Show ();
				return;
			}
			_directory = dir;
			_adapter.AddDirectoryContents (visibleThings);
		}
	}
}
