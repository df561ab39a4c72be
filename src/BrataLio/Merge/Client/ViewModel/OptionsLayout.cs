/*
 * Sort and filter options for a screen; both collections start empty, so they are null only if a
 * setter replaces them, and the selected options are not checked against them.
 */
using System.Collections.ObjectModel;
using BrataLio.Merge.Client.Data;

namespace BrataLio.Merge.Client.ViewModel
{
    public class OptionsLayout
    {
        public OptionsLayout()
        {
            SortOptions = new ObservableCollection<Option>();
            FilterOptions = new ObservableCollection<Option>();
        }

        public ObservableCollection<Option> SortOptions { get; set; }

        public ObservableCollection<Option>  FilterOptions { get; set; }

        public Option SortOptionSelected { get; set; }
        public Option FilterOptionsSelected { get; set; }
    }
}
