/*
 * XML reply shapes for item requests, both with root element Response and with HasMore and the
 * status values kept as unparsed strings. ItemsResponse reads a list of Item elements inside an
 * Items wrapper, while ItemResponse reads one Item element placed directly under the root.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data.Responses
{
    [XmlRoot("Response")]
    public class ItemsResponse
    {
        [XmlAttribute("HasMore")]
        public string HasMore { get; set; }
        
        [XmlArrayItem("Item")]
        public List<ItemData> Items { get; set; }

        [XmlAttribute("StatusCode")]
        public string StatusCode { get; set; }

        [XmlAttribute("StatusText")]
        public string StatusText { get; set; }
    }

    [XmlRoot("Response")]
    public class ItemResponse
    {
        [XmlAttribute("HasMore")]
        public string HasMore { get; set; }

        [XmlElement("Item")]
        public ItemData Item { get; set; }

        [XmlAttribute("StatusCode")]
        public string StatusCode { get; set; }

        [XmlAttribute("StatusText")]
        public string StatusText { get; set; }
    }
}
