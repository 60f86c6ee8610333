using System;
using System.Diagnostics;
using System.IO;
using NLog;
using Norvomex.Model;

namespace Norvomex.Extensions
{
    /// <summary>
    /// ItemInfoExtension
    /// </summary>
    public static class ItemInfoExtension
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Open an explorer to view the location of file or directory specified by FullName.
        /// </summary>
        /// <param name="item"></param>
        public static void OpenFolder(this ItemInfo item)
        {
            try
            {
                // Does nothing when neither a file nor a directory exists at the path.
                if (!File.Exists(item.FullName) &&
                    !Directory.Exists(item.FullName))
                    return;
                // Explorer's /select switch opens the parent folder with the item highlighted. The
                // quotes keep paths containing spaces or commas intact.
                var selectPara = string.Format("/select,\"{0}\"", item.FullName);
                Process.Start("explorer", selectPara);
            }
            catch (Exception e)
            {
                Logger.Error(e, "OpenFolder: Caught unexpected exception.");
            }
        }

        /// <summary>
        /// Open the file or directory with explorer.
        /// </summary>
        /// <param name="item"></param>
        public static void Open(this ItemInfo item)
        {
            try
            {
                if (File.Exists(item.FullName) ||
                    Directory.Exists(item.FullName))
                    Process.Start(item.FullName);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Open: Caught unexpected exception.");
            }
        }

        /// <summary>
        /// Delete the file or directory specified by FullName.
        /// </summary>
        /// <param name="item"></param>
        public static void Delete(this ItemInfo item)
        {
            try
            {
                if (File.Exists(item.FullName))
                    File.Delete(item.FullName);
                // Both checks run, and Directory.Delete with true removes all contents; any
                // failure is logged, not thrown.
                if (Directory.Exists(item.FullName))
                    Directory.Delete(item.FullName,
                        true);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Delete: Caught unexpected exception.");
            }
        }
    }
}
