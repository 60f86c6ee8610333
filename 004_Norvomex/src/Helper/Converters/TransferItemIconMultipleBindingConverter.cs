using System.IO;
using Norvomex.Share.Adapter;

namespace Norvomex.Helper.Converters
{
    /// <summary>
    /// Tells whether a shared item is still on disk, which decides the item's icon and menu.
    /// </summary>
    public class TransferItemIconMultipleBindingConverter
    {
        public static bool IsItemExistent(NorvoMexemType type, string path)
        {
            return type == NorvoMexemType.Folder ? Directory.Exists(path) : File.Exists(path);
        }
    }
}
