using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Norvomex.Helper
{
    using Resource = Norvomex.Assets.Strings.Resource;

    /// <summary>
    /// Lets the user pick several items to share and sorts the picked paths into files and
    /// folders.
    /// </summary>
    public class FileDialogExtension
    {
        public FileDialogExtension()
        {
            this.Directorys = Enumerable.Empty<DirectoryInfo>();
            this.Files = Enumerable.Empty<FileInfo>();
        }

        public IEnumerable<DirectoryInfo> Directorys { get; private set; }

        public IEnumerable<FileInfo> Files { get; private set; }

        /// <summary>
        /// Shows the dialog; true when the user picked at least one item.
        /// </summary>
        public bool OpenFileDialog()
        {
            var dialog = new OpenFileDialog() { Multiselect = true, Title = Resource.PickFiles };
            if (dialog.ShowDialog() != true)
            {
                return false;
            }

            this.Directorys = dialog.FileNames.Where(Directory.Exists).Select(path => new DirectoryInfo(path)).ToList();
            this.Files = dialog.FileNames.Where(File.Exists).Select(path => new FileInfo(path)).ToList();
            return this.Directorys.Any() || this.Files.Any();
        }
    }
}
