/*
 * A layout with a free-form Context attribute and one nested Item element.
 */
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data.Layout
{
    public class CustomLayout : LayoutItem
    {
        [XmlAttribute]
        public string Context { get; set; }

        [XmlElement("Item")]
        public ItemData Item { get; set; }
    }
}
