/*
 * A default choice plus its list of options, where each Option is read from a repeated Option
 * element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data
{
    public class GroupOptions
    {
        public string Default { get; set; }

        [XmlElement("Option")]
        public List<Option> Options { get; set; }
    }

}
