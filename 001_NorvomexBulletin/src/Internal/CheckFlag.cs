/*
 * XML model of the signed flag file, whose LastUpdate index tells the updater whether a newer
 * bulletin list exists. Load never returns null: a missing or unreadable file yields a flag with
 * index -1.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Norvomex.Updater.Helper;

namespace Norvomex.Bulletin.Internal
{
    [XmlRoot("Flag")]
    [XmlType("CheckFlag")]
    public class CheckFlag
    {
        public CheckFlag()
        {
            this.LastUpdate = new LastUpdate();
        }
        public static CheckFlag Load(string fileFullPath)
        {
            CheckFlag checkFlag = null;
            try
            {
                using (FileStream file = File.Open(fileFullPath, FileMode.Open))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(CheckFlag));
                    checkFlag = serializer.Deserialize(file) as CheckFlag;
                }
            }
            catch { }
            finally { if (null == checkFlag) { checkFlag = new CheckFlag(); } }
            return checkFlag;
        }

        [XmlElement(ElementName = "LastUpdate", IsNullable = false)]
        public LastUpdate LastUpdate { get; set; }
    }
    [XmlType("LastUpdate")]
    public class LastUpdate
    {
        public LastUpdate()
        {
            // -1 lets any published index of 0 or more count as newer than a missing file.
            this.Index = -1;
            this.Timestamp = string.Empty;
        }

        [XmlAttribute("index")]
        public int Index { get; set; }
        [XmlAttribute("timestamp")]
        public string Timestamp { get; set; }

        /// <summary>
        /// Only Index is compared, and Timestamp plays no part. Example: 5 against 3 is newer, 5
        /// against 5 is not.
        /// </summary>
        public bool IsNewer(LastUpdate update)
        {
            return this.Index > update.Index;
        }
    }
}
