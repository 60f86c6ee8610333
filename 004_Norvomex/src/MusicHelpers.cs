using System.Collections.Generic;

namespace Norvomex
{
    /// <summary>
    /// Static music path lists; all are null until assigned, so callers must set them before use.
    /// </summary>
    public static class MusicHelpers
    {
        public static List<string> musicPaths;
        public static List<string> selectedItemsPaths;
        public static List<string> searchedItemsPaths;
    }
}
