/*
 * Empty abstract base type for items a layout lists as Data elements.
 */
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data
{
    public abstract class ContentData
    { }
}
