/*
 * Holds a pair of Rows and Columns counts, each read from an XML attribute of the same name.
 */
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data.Layout
{
    public class TileGrid
    {
        [XmlAttribute("Rows")]
        public int Rows { get; set; }
        [XmlAttribute("Columns")]
        public int Columns { get; set; }
    }
}
