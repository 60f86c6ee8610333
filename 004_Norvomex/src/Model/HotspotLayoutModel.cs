/*
 * Plain record of a position, two identifiers and a usage flag, with no change notifications.
 */
namespace Norvomex.Model
{
    public class HotspotLayoutModel
    {
        public double Top { get; set; }
        public double Left { get; set; }
        public string UniqueId { get; set; }
        public string SourceUniqueId { get; set; }
        public bool isUsed { get; set; }
    }
}
