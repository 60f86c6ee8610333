using Android.Content;
using System.Collections.Generic;
using Android.App;
using Android.Database;
using Android.Provider;
using Android.Net;

namespace Norvomex
{
    /// <summary>
    /// Static path lists shared across screens; both start null until something assigns them.
    /// </summary>
    public static class FileHelperClass
    {
        public static List<string> allFilesPaths;
        public static List<string> allSearchedFilesPaths;
    }
}
