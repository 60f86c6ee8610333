/*
 * XML model of the local read history: one Bulletin element per bulletin Guid with a read counter.
 * Load yields an empty history when the file is missing or invalid. Save overwrites the whole file
 * through FileMode.Create, so the updater can load the history, edit the list and write it back.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Norvomex.Bulletin.Internal
{
    [XmlType("History")]
    [XmlRoot("History")]
    public class History
    {
        public History()
        {
            this.Items = new List<HistoryItem>();
        }
        public static History Load(string fileFullPath)
        {
            History history = null;
            try
            {
                using (FileStream file = File.Open(fileFullPath, FileMode.Open))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(History));
                    history = serializer.Deserialize(file) as History;
                }
            }
            catch { }
            finally { if (null == history) { history = new History(); } }
            return history;
        }

        [XmlArray(ElementName = "Bulletins", IsNullable = false)]
        [XmlArrayItem(ElementName = "Bulletin", IsNullable = false)]
        public List<HistoryItem> Items { get; set; }

        /// <summary>
        /// The parent folder must already exist; the updater creates it before calling.
        /// </summary>
        public void Save(string fileFullPath)
        {
            using (FileStream file = File.Open(fileFullPath, FileMode.Create))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(History));
                serializer.Serialize(file, this);
            }
        }
    }
    [XmlType("Bulletin")]
    public class HistoryItem
    {
        #region Constructoring
        public HistoryItem()
        {
            this.Guid = string.Empty;
            // The updater resets this to 0 for a bulletin whose content was updated.
            this.ReadTimes = 0;
        }
        #endregion
        #region Properties
        [XmlAttribute("guid")]
        public string Guid { get; set; }
        [XmlAttribute("readtimes")]
        public int ReadTimes { get; set; }
        #endregion
    }
}
