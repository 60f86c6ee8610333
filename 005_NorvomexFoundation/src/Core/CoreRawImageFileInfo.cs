/*
 * A CoreFileInfo for an image file that can carry a linked thumbnail entry.
 */
namespace Norvomex.Foundation.Core
{
    public class CoreRawImageFileInfo : CoreFileInfo
    {
        public CoreRawImageFileInfo(string fullname, string id = null)
            : base(fullname, id)
        { }

        public CoreThumbnailFileInfo Thumbnail { get; set; }
    }
}
