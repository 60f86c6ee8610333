/*
 * XML model of one bulletin's content file: per-language title, subject and action texts, plus
 * ordered paragraphs that may each name an image. The updater loads it after verifying the
 * download, and only to collect the image names it must fetch. Load returns a default instance,
 * with empty lists and no images, when the file is missing or cannot be parsed, so callers never
 * see null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Norvomex.Bulletin.Internal
{
    [XmlRoot("Content")]
    [XmlType("Content")]
    public class Content
    {
        public Content()
        {
            this.Guid = string.Empty;
            // Category is stored as the enum name string and defaults to Normal's name; text read
            // from the file is not checked against BulletinCategory.
            this.Category = BulletinCategory.Normal.ToString();
            this.Title = new List<Resource>();
            this.Subject = new List<Resource>();
            this.Paragraphs = new List<Paragraph>();
            this.Action = new Action();
        }
        public static Content Load(string fileFullPath)
        {
            Content content = null;
            try
            {
                using (FileStream file = File.Open(fileFullPath, FileMode.Open))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Content));
                    content = serializer.Deserialize(file) as Content;
                }
            }
            catch { }
            finally { if (null == content) { content = new Content(); } }
            return content;
        }

        [XmlAttribute("guid")]
        public string Guid { get; set; }
        [XmlAttribute("category")]
        public string Category { get; set; }
        /// <summary>
        /// Each list element holds Resource children, one per language, so one element can carry
        /// several translations of the same text.
        /// </summary>
        [XmlArray(ElementName="Title", IsNullable=false)]
        [XmlArrayItem(ElementName="Resource", IsNullable=false)]
        public List<Resource> Title { get; set; }
        [XmlArray(ElementName = "Subject", IsNullable = false)]
        [XmlArrayItem(ElementName = "Resource", IsNullable = false)]
        public List<Resource> Subject { get; set; }
        [XmlArray(ElementName = "Paragraphs", IsNullable = false)]
        [XmlArrayItem(ElementName = "Paragraph", IsNullable = false)]
        public List<Paragraph> Paragraphs { get; set; }
        [XmlElement(ElementName = "Action")]
        public Action Action { get; set; }
    }
    /// <summary>
    /// One piece of text tagged with a language code. Both values default to empty strings, so a
    /// missing attribute reads as empty rather than null.
    /// </summary>
    [XmlType("Resource")]
    public class Resource
    {
        public Resource()
        {
            this.Language = string.Empty;
            this.Text = string.Empty;
        }
        [XmlAttribute("language")]
        public string Language { get; set; }
        [XmlAttribute("text")]
        public string Text { get; set; }
    }
    /// <summary>
    /// Used by both Content.Action and Paragraph.More: a target string with localized descriptions.
    /// </summary>
    [XmlType("Action")]
    public class Action
    {
        public Action()
        {
            this.Target = string.Empty;
            this.Description = new List<Resource>();
        }
        [XmlAttribute("target")]
        public string Target { get; set; }
        [XmlArray(ElementName = "Description", IsNullable = false)]
        [XmlArrayItem(ElementName = "Resource", IsNullable = false)]
        public List<Resource> Description { get; set; }
    }
    [XmlType("Paragraph")]
    public class Paragraph
    {
        public Paragraph()
        {
            this.Index = -1;
            // Image defaults to "", which the updater leaves out of its list of image names.
            this.Image = string.Empty;
            this.Description = new List<Resource>();
            this.More = new Action();
        }
        /// <summary>
        /// Comes from the file's attribute and defaults to -1; the updater walks paragraphs in list
        /// order, not by Index.
        /// </summary>
        [XmlAttribute("index")]
        public int Index { get; set; }
        [XmlAttribute("image")]
        public string Image { get; set; }
        [XmlArray(ElementName="Description", IsNullable=false)]
        [XmlArrayItem(ElementName="Resource", IsNullable=false)]
        public List<Resource> Description { get; set; }
        [XmlElement(ElementName="More")]
        public Action More { get; set; }
    }
}
