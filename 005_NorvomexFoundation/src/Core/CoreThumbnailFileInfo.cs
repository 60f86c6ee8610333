/*
 * A CoreFileInfo for a thumbnail that counts as downloaded whenever its file exists, whatever its
 * time or length.
 */
namespace Norvomex.Foundation.Core
{
    public class CoreThumbnailFileInfo : CoreFileInfo
    {
        public CoreThumbnailFileInfo(string fullname, string id = null)
            : base(fullname, id)
        { }

        public override bool IsDownloaded
        {
            get { return this.Exists; }
        }
    }
}
