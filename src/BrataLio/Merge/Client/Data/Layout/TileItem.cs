/*
 * One tile read from XML: its kind, its spans, the item it shows, and navigation and command
 * attributes kept as strings; LayoutFactory.CreateTile turns each one into a tile view model.
 */
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data.Layout
{
    public class TileItem
    {
        [XmlAttribute("Kind")]
        public string Kind { get; set; }

        /// <summary>
        /// An absent ColumnSpan or RowSpan attribute leaves the span at 0.
        /// </summary>
        [XmlAttribute("ColumnSpan")]
        public int ColumnSpan { get; set; }

        [XmlAttribute("RowSpan")]
        public int RowSpan { get; set; }

        [XmlElement("Item")]
        public ItemData ItemData { get; set; }




        [XmlAttribute("NavigateLayoutId")]
        public string NavigateLayoutId { get; set; }


        [XmlAttribute("Context")]
        public string Context { get; set; }


        [XmlAttribute("CommandAction")]
        public string CommandAction { get; set; }

    }
}
