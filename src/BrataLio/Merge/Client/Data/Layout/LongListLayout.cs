/*
 * Long list layout read from XML: a Rows count attribute and a single Item element mapped to
 * GroupItem.
 */
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data.Layout
{
    public class LongListLayout : LayoutItem
    {
        [XmlAttribute]
        public int Rows { get; set; }

        [XmlElement("Item")]
        public ItemData GroupItem { get; set; }
    }

}
