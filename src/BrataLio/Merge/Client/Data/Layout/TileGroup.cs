/*
 * One group of tiles: tile size as double attributes, a content group id, a tag, and the tiles,
 * which serialize as TileItem elements under an Items wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data.Layout
{
    public class TileGroup
    {
        [XmlAttribute("TileWidth")]
        public double TileWidth { get; set; }

        [XmlAttribute("TileHeight")]
        public double TileHeight { get; set; }

        [XmlAttribute("ContentGroupId")]
        public string ContentGroupId { get; set; }

        [XmlAttribute("Tag")]
        public string Tag { get; set; }

        public List<TileItem> Items { get; set; }
    }
}
