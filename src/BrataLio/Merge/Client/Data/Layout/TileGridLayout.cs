/*
 * A layout of tile groups, serialized as TileGroupLayout elements inside a TileGroups wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data.Layout
{
    public class TileGridLayout : LayoutItem
    {
        [XmlArrayItem("TileGroupLayout")]
        public List<TileGroup> TileGroups { get; set; }
    }
}
