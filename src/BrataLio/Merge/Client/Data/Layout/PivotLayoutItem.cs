/*
 * One pivot entry: a title, a selection flag kept as text that PivotLayoutContent parses later, a
 * tag, and its nested Layout.
 */
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data.Layout
{
    public class PivotLayoutItem
    {
        [XmlAttribute("Title")]
        public string Title { get; set; }

        [XmlAttribute("IsSelected")]
        public string IsSelected { get; set; }

        [XmlElement("Layout")]
        public LayoutItem Layout { get; set; }

        [XmlAttribute("Tag")]
        public string Tag { get; set; }
    }
}
