/*
 * Adds Columns and Rows counts, each read from an XML attribute of the same name, to the TileGroup
 * it extends.
 */
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data.Layout
{
    public class TileGridGroupLayout : TileGroup
    {
        [XmlAttribute("Columns")]
        public int Columns { get; set; }
        [XmlAttribute("Rows")]
        public int Rows { get; set; }
    }
}
