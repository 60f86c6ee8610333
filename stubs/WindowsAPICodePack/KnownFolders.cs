// Stand-in for the Windows API Code Pack shell library (Microsoft.WindowsAPICodePack.Shell), which
// no registry serves. Only the known folders the remote-view list asks for, as the folders that
// hold the library's files: the Pictures and Music folders of the user.
using System;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public interface IKnownFolder
    {
        string Path { get; }
    }

    public static class KnownFolders
    {
        public static IKnownFolder PicturesLibrary
        {
            get { return new KnownFolder(Environment.SpecialFolder.MyPictures); }
        }

        public static IKnownFolder MusicLibrary
        {
            get { return new KnownFolder(Environment.SpecialFolder.MyMusic); }
        }

        private class KnownFolder : IKnownFolder
        {
            private readonly Environment.SpecialFolder folder;

            public KnownFolder(Environment.SpecialFolder folder)
            {
                this.folder = folder;
            }

            public string Path
            {
                get { return Environment.GetFolderPath(folder); }
            }
        }
    }
}
