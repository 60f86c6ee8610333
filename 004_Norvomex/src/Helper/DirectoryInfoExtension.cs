using System.IO;
using System.Linq;

namespace Norvomex.Helper
{
    public static class DirectoryInfoExtension
    {
        /// <summary>
        /// The size in bytes of all files in the folder and its subfolders.
        /// </summary>
        public static long GetLength(this DirectoryInfo directory)
        {
            return directory.EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length);
        }
    }
}
