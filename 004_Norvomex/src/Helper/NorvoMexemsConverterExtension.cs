/*
 * Turns a sequence of path strings into NorvoMexemInformation entries for the files and folders
 * that exist, keeping the input order. Drive roots and paths that exist as neither a file nor a
 * folder are dropped silently, and a path is tested as a file before it is tested as a folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Norvomex.Share.Adapter;

namespace Norvomex.Helper
{
    public static class NorvoMexemsConverterExtension
    {
        /// <summary>
        /// A null sequence throws ArgumentNullException; an empty one gives an empty list.
        /// </summary>
        public static List<NorvoMexemInformation> ConverterToNorvoMexems(this IEnumerable<string> files)
        {
            if (null == files)
            {
                throw new ArgumentNullException();
            }

            List<NorvoMexemInformation> norvoMexems = new List<NorvoMexemInformation>();
            bool isDrive = false;
            DriveInfo[] allDrives;
            FileInfo info;
            DirectoryInfo directory;
            foreach (var file in files)
            {
                isDrive = false;
                // The drive list is fetched again for each path. A path is skipped only when it
                // equals a drive name exactly, such as C:\ for drive C. The comparison is
                // case-sensitive, so c:\ is not matched as a root here.
                allDrives = DriveInfo.GetDrives();
                foreach (var drive in allDrives)
                {
                    if (file == drive.Name)
                    {
                        isDrive = true;
                        break;
                    }
                }
                if (!isDrive)
                {
                    info = new FileInfo(file);
                    if (info.Exists)
                    {
                        // For a file, the entry's size is its byte length from FileInfo and its
                        // path is the full, absolute form.
                        norvoMexems.Add(new NorvoMexemInformation
                        {
                                           Name = info.Name, 
                                           Path = info.FullName, 
                                           Size = info.Length,
                                           Type = NorvoMexemType.File
                                       });
                    }
                    else
                    {
                        directory = new DirectoryInfo(file);
                        if (directory.Exists)
                        {
                            norvoMexems.Add(new NorvoMexemInformation
                            {
                                Name = directory.Name,
                                Path = directory.FullName,
                                Size = directory.GetLength(),
                                Type = NorvoMexemType.Folder
                            });
                        }
                    }
                }
            }

            return norvoMexems;
        }
    }
}
