/*
 * Builds a pivot view model from PivotLayout data: one PivotItemContent per entry, in order, each
 * with its parsed selection flag and a view model for its nested layout from LayoutFactory.
 * SelectedIndex tracks the one selected pivot.
 */
using System.Collections.ObjectModel;
using System.Windows;
using BrataLio.Merge.Client.Data;
using BrataLio.Merge.Client.Data.Layout;

namespace BrataLio.Merge.Client.ViewModel
{
    public class PivotLayoutContent : TitledLayoutContentBase
    {
        public ObservableCollection<PivotItemContent> Pivots { get; set; }


        /// <summary>
        /// -1 means no pivot is selected. It stays -1 when no entry parses as true.
        /// </summary>
        int _selectedIndex = -1;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex != value)
                {
                    _selectedIndex = value;
                    NotifyPropertyChanged("SelectedIndex");
                }
            }
        }



        internal static LayoutContentBase FromLayoutData(PivotLayout layoutData)
        {
            var layoutContent = new PivotLayoutContent();

            layoutContent.Pivots = new ObservableCollection<PivotItemContent>();
            int index = 0;
            PivotItemContent pivotContent;
            foreach (var pivotItem in layoutData.Items)
            {
                pivotContent = new PivotItemContent();
                pivotContent.Name = pivotItem.Title;
                bool isSelected;
                // TryParse ignores case and leaves isSelected false on null or unrecognised text,
                // so "True" selects and "yes" does not.
                bool.TryParse(pivotItem.IsSelected, out isSelected);
                pivotContent.IsSelected = isSelected;

                if (pivotItem.Layout != null)
                {
                    pivotContent.LayoutContent = LayoutFactory.FromLayoutDataItem(pivotItem.Layout);
                }
                layoutContent.Pivots.Add(pivotContent);
                // Text that is not true or false leaves the item unselected. When several items
                // say true, the last one wins and the earlier one is unselected.
                if (isSelected)
                {
                    if (layoutContent.SelectedIndex >= 0)
                        layoutContent.Pivots[layoutContent.SelectedIndex].IsSelected = false;
                    layoutContent.SelectedIndex = index;
                }
                index++;
            }

            // For example, entries false, true, true end with SelectedIndex 2 and only the third
            // pivot selected.
            if (layoutContent.SelectedIndex >= 0)
                layoutContent.Pivots[layoutContent.SelectedIndex].IsSelected = true;
            return layoutContent;
        }

      
    }
}
