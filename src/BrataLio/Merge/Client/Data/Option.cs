/*
 * An id and display name pair read from XML attributes.
 */
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data
{
    public class Option
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }
    }
}
