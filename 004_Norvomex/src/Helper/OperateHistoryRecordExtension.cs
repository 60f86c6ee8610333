/*
 * Opens or deletes on disk the file or folder whose path a HistoryRecord holds, choosing the
 * action by the record's item type. Paths that no longer exist are skipped without error, and item
 * types other than File and Folder do nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using Norvomex.Common.Log;
using Norvomex.Models;
using Norvomex.Share.Adapter;

namespace Norvomex.Helper
{
    /// <summary>
    /// The same file actions as for NorvoMexemInformation, applied to the path stored in a history
    /// record. Only the disk is touched; the record itself is left unchanged.
    /// </summary>
    public static class OperateHistoryRecordExtension
    {
        private const string EXPLORER = "explorer";
        private const string SELECTPARAM = "/select,";

        /// <summary>
        /// Open item.
        /// </summary>
        ///<param name="toOpenFileDirectly">true, to open the uploaded file directly when double clicking ;
        ///false, to open the uploaded directory of the file.
        ///</param>
        public static string Open(this HistoryRecord record, bool toOpenFileDirectly = false)
        {
            // By default a file is shown in an Explorer window with the file selected, by passing
            // /select, and the quoted path. Passing true starts the file through its associated
            // program instead. A folder is opened by starting its path in either case. An
            // exception from the check or the launch is logged, and its message is returned in
            // place of the empty string.
            string errorMessage = "";
            try
            {
                Logger.LogMethodEntry();

                if (NorvoMexemType.File == record.ItemType)
                {
                    if (File.Exists(record.ItemFullPath))
                    {
                        if(!toOpenFileDirectly)
                        {
                            // The quotes keep a path containing spaces in one argument, for
                            // example /select,"C:\My Files\a.txt".
                            Process.Start(EXPLORER, SELECTPARAM + "\"" + record.ItemFullPath + "\"");
                        }
                        else
                        {
                            Process.Start(record.ItemFullPath);
                        }
                    }
                }
                else if(NorvoMexemType.Folder == record.ItemType)
                {
                    if (Directory.Exists(record.ItemFullPath))
                    {
                        Process.Start(record.ItemFullPath);
                    }
                }

                Logger.LogMethodExit();
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message);

                errorMessage = ex.Message;
            }
            return errorMessage;
        }

        /// <summary>
        /// Folders are removed recursively with all their contents. Exceptions, such as a file in
        /// use or missing permission, are logged and not rethrown.
        /// </summary>
        public static string Delete(this HistoryRecord record)
        {
            string errorMessage = "";
            try
            {
                Logger.LogMethodEntry();
                if (NorvoMexemType.File == record.ItemType)
                {
                    if (File.Exists(record.ItemFullPath))
                    {
                        File.Delete(record.ItemFullPath);
                    }
                }
                else if(NorvoMexemType.Folder == record.ItemType)
                {
                    if (Directory.Exists(record.ItemFullPath)) 
                    {
                        Directory.Delete(record.ItemFullPath, true);
                    }
                }

                Logger.LogMethodExit();
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message);
            }
            return errorMessage;
        }
    }
}
