/*
 * Opens or deletes on disk the file or folder described by a NorvoMexemInformation, using its Path
 * and Type. Missing paths and other item types are skipped, and exceptions from either action are
 * logged rather than thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using Norvomex.Common.Log;
using Norvomex.Share.Adapter;

namespace Norvomex.Helper
{
    public static class OperateNorvoMexemExtension
    {
        private const string EXPLORER = "explorer";
        private const string SELECTPARAM = "/select,";

        /// <summary>
        /// Open item.
        /// </summary>
        ///<param name="toOpenFileDirectly">true, to open the uploaded file directly when double clicking ;
        ///false, to open the uploaded directory of the file.
        ///</param>
        public static string Open(this NorvoMexemInformation norvoMexem, bool toOpenFileDirectly = false)
        {
            // By default a file is shown selected in an Explorer window; with toOpenFileDirectly
            // set to true it is started with its associated program. A folder is opened by
            // starting its path. Exceptions are logged only.
            string errorMessage = "";
            try
            {
                Logger.LogMethodEntry();
                if (norvoMexem.Type == NorvoMexemType.File)
                {
                    if (File.Exists(norvoMexem.Path))
                    {
                        if (!toOpenFileDirectly)
                        {
                            // The path is wrapped in quotes after /select, so that spaces in it do
                            // not split the argument.
                            Process.Start(EXPLORER, SELECTPARAM + "\"" + norvoMexem.Path+"\"");
                        }
                        else
                        {
                            Process.Start(norvoMexem.Path);
                        }
                    }
                }
                else if (norvoMexem.Type == NorvoMexemType.Folder)
                {
                    if (Directory.Exists(norvoMexem.Path))
                    {
                        Process.Start(norvoMexem.Path);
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

        /// <summary>
        /// Deletes a file, or a folder recursively with everything inside it; a missing path is
        /// skipped and exceptions are logged only.
        /// </summary>
        public static string Delete(this NorvoMexemInformation norvoMexem)
        {
            string errorMessage = "";
            try
            {
                Logger.LogMethodEntry();
                if (norvoMexem.Type == NorvoMexemType.File)
                {
                    if (File.Exists(norvoMexem.Path))
                    {
                        File.Delete(norvoMexem.Path);
                    }
                }
                else if (norvoMexem.Type == NorvoMexemType.Folder)
                {
                    if (Directory.Exists(norvoMexem.Path))
                    {
                        Directory.Delete(norvoMexem.Path, true);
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
