/*
 * Collection of ItemData with no members beyond those of Collection<ItemData>.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data.Layout
{
    public class ItemsCollection: Collection<ItemData>
    {
        
    }


}
