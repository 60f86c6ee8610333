/*
 * Plain record of a source id, avatar and name; Avatar and Name are virtual for overriding.
 */
using Norvomex.Foundation.Core;

namespace Norvomex.Model
{
    public class ScanMoreModel
    {
        public string SourceUniqueId { get; set; }
        public virtual CoreAvatar Avatar { get; set; }
        public virtual string Name {get;set;}
    }
}
