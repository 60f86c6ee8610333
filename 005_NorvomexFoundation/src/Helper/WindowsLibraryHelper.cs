using System.Collections.Generic;
using System.IO;
using Microsoft.WindowsAPICodePack.Shell;

namespace Norvomex.Foundation.Helper
{
    internal static class WindowsLibraryHelper
    {
        /// <summary>
        /// The folders that a Windows library (e.g. Pictures) includes.
        /// </summary>
        internal static IEnumerable<DirectoryInfo> GetLibraryDirectories(IKnownFolder library)
        {
            return new[] { new DirectoryInfo(library.Path) };
        }
    }
}
