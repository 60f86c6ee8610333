/*
 * Builds the prompt executable's full path by appending a fixed file name to the process's current
 * working directory.
 */
using System.IO;

namespace Norvomex.Updater.Helper
{
    public static class PromptUserUpdateHelper
    {
        static string _NORVOMEXPrompt = "\\NorvoMexPrompt.exe";

        public static string GetPromptAppPath()
        {
            return Directory.GetCurrentDirectory() + _NORVOMEXPrompt;
        }
    }
}
