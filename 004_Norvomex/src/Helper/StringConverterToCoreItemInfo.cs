/*
 * Turns paths into outbound CoreFileInfo and CoreDirectoryInfo items and skips paths that exist as
 * neither. A null or empty input gives null, while input whose paths all miss gives an empty list.
 */
using NLog;
using Norvomex.Foundation.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Norvomex.Helper
{
    /// <summary>
    /// 字符串转CoreItemInfo
    /// </summary>
    public static class StringConverterToCoreItemInfo
    {
        /// <summary>
        /// 将文件或目录路径转换为CoreItemInfo集合
        /// </summary>
        /// <param name="files">文件或目录路径</param>
        /// <returns>CoreItemInfo集合，无路径时返回null</returns>
        public static IEnumerable<CoreItemInfo> ConverterToCoreItemInfo(IEnumerable<String> files)
        {
            if (files == null)
            {
                return null;
            }
            // Materialized once so the count check and the loop do not enumerate the source twice.
            var filePaths = files.ToList();
            if (filePaths.Count == 0)
            {
                return null;
            }
            var coreItemInfos = new List<CoreItemInfo>();
            foreach (var path in filePaths)
            {
                Logger.Trace("Got: {0}", path);
                var file = new FileInfo(path);
                if (file.Exists)
                {
                    // The type key is the lowercased extension without its dot, e.g. Report.PDF
                    // gives ".pdf", which splits to "" and "pdf", so the key is "pdf". A file
                    // without an extension gives an empty string.
                    coreItemInfos.Add(new CoreFileInfo(file.FullName)
                                      {
                                          ShareType = CoreShareType.Outbound,
                                          FileType = FileExtensionHelper.GetFileType(
                                              file.Extension.ToLower().Split('.').LastOrDefault()),
                                          Length = file.Length
                                      });
                }
                // Tested independently of the file check, so a path is added as whichever kind
                // exists.
                var directory = new DirectoryInfo(path);
                if (directory.Exists)
                {
                    var state = new CoreDirectoryInfo(directory.FullName, true)
                                {
                                    ShareType = CoreShareType.Outbound
                                };
                    // Copied from ActualLength so directory items carry a Length like file items.
                    state.Length = state.ActualLength;
                    coreItemInfos.Add(state);
                }
            }
            return coreItemInfos;
        }
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
