using System.Windows.Controls;

namespace Norvomex.Resource.Controls
{
    /// <summary>
    /// An image of the client's pages; it shows its Source as <see cref="Image"/> does.
    /// </summary>
    public class AccessbilityImage : Image
    {
    }
}
