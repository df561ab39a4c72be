/*
 * A plain Collection of ItemData with no behavior added.
 */
using System.Collections.ObjectModel;

namespace BrataLio.Merge.Client.Data.Layout
{
    public class LayoutItemCollection : Collection<ItemData>
    {
    }
}
