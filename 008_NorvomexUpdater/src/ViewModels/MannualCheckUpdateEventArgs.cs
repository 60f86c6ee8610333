using System;

namespace Norvomex.Updater.ViewModels
{
	/// <summary>
	/// Result of a manual "check for updates": whether an update is needed and, if so, its version.
	/// </summary>
	public class MannualCheckUpdateEventArgs : EventArgs
	{
		public MannualCheckUpdateEventArgs(bool isNeedUpdate, string versionStr)
		{
			IsNeedUpdate = isNeedUpdate;
			VersionStr = versionStr;
		}

		public bool IsNeedUpdate { get; private set; }

		public string VersionStr { get; private set; }
	}
}
