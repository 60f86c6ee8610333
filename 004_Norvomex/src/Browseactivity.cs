namespace Norvomex
{
	/// <summary>
	/// Where the file picker starts browsing: phoneOrSdCard sets the folder before it opens
	/// FilePickerActivity, and FileListFragment lists it.
	/// </summary>
	public static class Browseactivity
	{
		public static class directory
		{
			public static string directry;
		}
	}
}
