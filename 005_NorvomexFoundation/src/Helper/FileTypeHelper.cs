/*
 * Maps a file to a category label. When several flags are set, audio wins over video and video
 * over image; anything else is "Document".
 */
using System;
using Norvomex.Foundation.Core;

namespace Norvomex.Foundation.Helper
{
    public static class FileTypeHelper
    {
        public static string GetFileType(CoreFileInfo file)
        {
            if (file == null) throw new ArgumentNullException("file");
            if (file.IsAudio) return "Music";
            if (file.IsVideo) return "Movie";
            if (file.IsImage) return "Photo";
            return "Document";
        }
    }
}
