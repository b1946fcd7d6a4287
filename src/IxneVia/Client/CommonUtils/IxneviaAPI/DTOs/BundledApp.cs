/*
 * Describes one bundled app entry with flags and a position for XML serialization.
 */
using System.Xml.Serialization;

namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs
{
    public class BundledApp
    {
        public string UID { get; set; }
        public string OpkPath { get; set; }
        public bool BuiltIn { get; set; }
        /// <summary>
        /// XmlSerializer skips this, so it is neither written to nor restored from XML.
        /// </summary>
        [XmlIgnore]
        public string URL { get; set; }
        public bool TopFive { get; set; }
        public int Position { get; set; }
        public bool Logical { get; set; }
        public bool FailedDownload { get; set; }
    }
}
