/*
 * Plain holders for a group's sort and filter choices and the current selection of each; the two
 * option kinds differ only by type, and nothing checks that a selection is in its list.
 */
using System.Collections.Generic;

namespace BrataLio.Merge.Client.ViewModel
{
    public class GroupOptions
    {
        public List<SortOptionItem> SortOptions { get; set; }
        public List<FilterOptionItem> FilterOptions { get; set; }

        public FilterOptionItem FilterOption_Selected { get; set; }
        public SortOptionItem SortOption_Selected { get; set; }
    }

    public abstract class GroupOptionItem
    {
        public string Name { get; set; }
        public string ID { get; set; }
    }

    public class FilterOptionItem : GroupOptionItem
    {

    }

    public class SortOptionItem : GroupOptionItem
    {

    }

}
