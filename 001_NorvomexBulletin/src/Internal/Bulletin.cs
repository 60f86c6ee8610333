/*
 * Plain data objects that the loader fills from a bulletin's cached content: a bulletin with its
 * localized title, subject, paragraphs keyed by index and a closing action, plus a read count that
 * the loader copies from the read history.
 */
namespace Norvomex.Bulletin.Internal
{
    using System.Collections.Generic;

    internal class Bulletin : IBulletin
    {
        public Bulletin(string guid)
        {
            this.Guid = guid;
            this.Category = BulletinCategory.Normal;
        }

        public string Guid { get; private set; }

        public BulletinCategory Category { get; set; }

        public string Title { get; set; }

        public string Subject { get; set; }

        public IDictionary<int, IBulletinParagraph> Paragraphs { get; set; }

        public IBulletinAction Action { get; set; }

        public int ReadTimes { get; set; }

        /// <summary>
        /// True only when Guid and Title are non-empty and there is at least one paragraph; Subject
        /// and Action are not checked.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return !(string.IsNullOrEmpty(this.Guid) ||
                    string.IsNullOrEmpty(this.Title) ||
                    (this.Paragraphs == null) ||
                    (this.Paragraphs.Count == 0));
            }
        }
    }

    internal class BulletinParagraph : IBulletinParagraph
    {
        public BulletinParagraph()
        {
            // Stays -1 until the loader copies the content's paragraph index in.
            this.Index = -1;
        }

        public int Index { get; set; }

        public string Image { get; set; }

        public string Description { get; set; }

        public IBulletinAction More { get; set; }
    }

    internal class BulletinAction : IBulletinAction
    {
        public BulletinAction()
        {
        }

        public string Target { get; set; }

        public string Description { get; set; }
    }
}
