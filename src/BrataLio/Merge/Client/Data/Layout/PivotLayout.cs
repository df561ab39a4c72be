/*
 * A layout whose pivot pages serialize as PivotItem elements inside an Items wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data.Layout
{
    public class PivotLayout : LayoutItem
    {
        [XmlArrayItem("PivotItem")]
        public List<PivotLayoutItem> Items { get; set; }
    }
}
