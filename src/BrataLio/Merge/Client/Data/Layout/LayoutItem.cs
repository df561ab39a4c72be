/*
 * Common XML shape of every layout: attributes for id, titles, background images and tag, plus
 * content items. All attributes stay raw strings, so IsBackgroundExplicit is not parsed as a
 * boolean here.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data.Layout
{
    public abstract class LayoutItem
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlAttribute("Title")]
        public string Title { get; set; }

        [XmlAttribute("SubTitle")]
        public string SubTitle { get; set; }

        [XmlAttribute("BackgroundUri")]
        public string BackgroundUri { get; set; }

        [XmlAttribute("WidescreenBackgroundUri")]
        public string WidescreenBackgroundUri { get; set; }

        [XmlAttribute("IsBackgroundExplicit")]
        public string IsBackgroundExplicit { get; set; }

        [XmlAttribute("Tag")]
        public string Tag { get; set; }

        /// <summary>
        /// Serialized as repeated Data elements directly under the layout element, with no wrapper
        /// element.
        /// </summary>
        [XmlElement("Data")]
        public List<Data.ContentData> DataItems { get; set; }
    }
}
