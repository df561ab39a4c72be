/*
 * Root Response element of a layout reply: a Layouts element that wraps Layout children, plus
 * status code and text attributes, read and written by the layout serializer in
 * MergeServiceRequests.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using BrataLio.Merge.Client.Data.Layout;

namespace BrataLio.Merge.Client.Data.Responses
{
    [XmlRoot("Response")]
    public class LayoutResponse
    {
        [XmlArrayItem("Layout")]
        public List<LayoutItem> Layouts { get; set; }

        [XmlAttribute("StatusCode")]
        public string StatusCode { get; set; }

        [XmlAttribute("StatusText")]
        public string StatusText { get; set; }
    }
}
