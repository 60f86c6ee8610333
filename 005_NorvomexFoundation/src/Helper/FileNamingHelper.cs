/*
 * Produces a free file path by appending " (n)" to the base name, counting up from 1 until no file
 * exists at that path.
 */
using System.IO;

namespace Norvomex.Foundation.Helper
{
    public class FileNamingHelper
    {
        internal const int MaxCharactersInPath = 259;

        public static string GetNewName(string originalFullName)
        {
            // Null or empty input is returned as is, without touching the file system.
            if (string.IsNullOrEmpty(originalFullName))
                return originalFullName;

            var directoryName = Path.GetDirectoryName(originalFullName);
            var fileName = Path.GetFileNameWithoutExtension(originalFullName);
            var extensionName = Path.GetExtension(originalFullName);
            string newName;
            var i = 0;
            do
            {
                i++;
                newName = Path.Combine(directoryName, string.Format("{0} ({1}){2}", fileName, i, extensionName));
                // When a candidate exceeds 259 characters, the base name loses the excess from its
                // end; for example, a 262-character candidate drops the last 3 name characters.
                if (newName.Length > MaxCharactersInPath)
                {
                    var overFlow = newName.Length - MaxCharactersInPath;
                    newName = Path.Combine(directoryName, string.Format("{0} ({1}){2}",
                                            fileName.Substring(0, fileName.Length - overFlow), i,
                                            extensionName));
                }
            } while (File.Exists(newName));

            return newName;
        }
    }
}
