/*
 * XML model of the signed bulletin list: one entry per bulletin with its Guid, modification
 * counter and Filter. The updater loads a local and a web copy and diffs them by Guid and
 * ModifyTimes. Load returns an empty list instead of null when the file is missing or invalid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Norvomex.Updater.Helper;

namespace Norvomex.Bulletin.Internal
{
    [XmlType("CheckList")]
    [XmlRoot("List")]
    public class CheckList
    {
        #region Constructoring
        public CheckList()
        {
            this.Items = new List<CheckLisItem>();
        }
        #endregion
        #region Methods
        public static CheckList Load(string fileFullPath)
        {
            CheckList checkList = null;
            try
            {
                // FileMode.Open throws on a missing file; the catch and finally turn that into an
                // empty list.
                using(FileStream file = File.Open(fileFullPath, FileMode.Open))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(CheckList));
                    checkList = serializer.Deserialize(file) as CheckList;
                }
            }
            catch { }
            finally { if (null == checkList) { checkList = new CheckList(); } }
            return checkList;
        }
        #endregion
        #region Properties
        [XmlArray(ElementName = "Items", IsNullable = false)]
        [XmlArrayItem(ElementName = "Item", IsNullable = false)]
        public List<CheckLisItem> Items { get; set; }
        #endregion
    }
    [XmlType("CheckLisItem")]
    public class CheckLisItem
    {
        #region Constructoring
        public CheckLisItem()
        {
            this.Guid = string.Empty;
            // An item lacking the attribute keeps -1, so any web copy with a counter of 0 or more
            // counts as modified.
            this.ModifyTimes = -1;
            this.Filter = new Filter();
        }
        #endregion
        #region Properties
        [XmlAttribute("guid")]
        public string Guid { get; set; }
        [XmlAttribute("modifytimes")]
        public int ModifyTimes { get; set; }
        [XmlElement(ElementName = "Filter", IsNullable = false)]
        public Filter Filter { get; set; }
        #endregion
    }
}
