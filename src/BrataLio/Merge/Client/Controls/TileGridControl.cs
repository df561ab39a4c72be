/*
 * Lays tile items out on a Grid found inside the items presenter, with columns and rows derived
 * from a collection of tile groups. Refresh rebuilds the grid's row and column definitions and
 * reassigns each container's Grid row, column and spans. It runs on Loaded, when the Groups
 * property is replaced and when the items change. Each item is placed by the group its view model
 * points to, filling that group's cells top to bottom and then left to right.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using BrataLio.Merge.Client.Internal;
using BrataLio.Merge.Client.ViewModel;

namespace BrataLio.Merge.Client.Controls
{
    public class TileGridControl : ItemsControl
    {
        public TileGridControl()
        {
            DefaultStyleKey = typeof(TileGridControl);
            // Loaded gives another chance to lay out once the visual tree exists, because Refresh
            // does nothing while ItemsGrid is null.
            Loaded += TileGridControl_Loaded;
            IsTabStop = false;
        }

        #region Groups
        public static readonly DependencyProperty GroupsProperty =
            DependencyProperty.Register("Groups", 
            typeof(ObservableCollection<TileGridGroup>), 
            typeof(TileGridControl),
            new PropertyMetadata(null, OnGroupsChanged));

        public ObservableCollection<TileGridGroup> Groups
        {
            get { return (ObservableCollection<TileGridGroup>)GetValue(GroupsProperty); }
            set { SetValue(GroupsProperty, value); }
        }

        /// <summary>
        /// Fires when the Groups instance is replaced, not when groups are added to or removed from
        /// the existing collection.
        /// </summary>
        private static void OnGroupsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (TileGridControl)d;
            ctrl.Refresh();
        }
        #endregion

        private void TileGridControl_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Items that are not already a TileGridItem are wrapped in one, and Refresh then
            // positions these wrappers.
            return new TileGridItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TileGridItem;
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            if (ItemsGrid != null)
            {
                ItemsGrid.RowDefinitions.Clear();
                ItemsGrid.ColumnDefinitions.Clear();
            }

            if (ItemsGrid != null && Groups != null)
            {
                //find row count.
                int rowCount = 1;
                
                // rowCount grows until it is a multiple of every group's Rows, so each group's
                // tiles divide the rows evenly. Example: groups with Rows 2 and then 3 go 1 to 2,
                // then 2 % 3 is not 0, giving 6. Rows 2 and then 4 give 8, a common multiple but
                // not the least one. Groups with zero Rows or zero Columns add no columns and
                // leave rowCount alone.
                foreach (TileGridGroup g in Groups)
                {
                    for (int i = 0; i < g.Columns; i++)
                    {
                        // If the number of rows and columns is more than 0
                        if (g.Columns > 0 && g.Rows > 0)
                        {
                            // Adds one fixed-width column per group column, placing the groups
                            // side by side in Groups order.
                            ItemsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(g.TileWidth) });
                            // if the row count is not a multiple of the group's rows, multiply it by them
                            if (rowCount % g.Rows != 0)
                            {
                                rowCount = rowCount * g.Rows;
                            }
                        }
                    }
                }
                // Rows use the default star height, so they share the grid's height equally.
                for (int r = 0; r < rowCount; r++)
                {
                    ItemsGrid.RowDefinitions.Add(new RowDefinition());
                }

                // Tracks state while walking the items in order. Items of one group are expected
                // to be consecutive: switching groups resets the index, so a group met again later
                // starts over at its first cell.
                int groupStartColumn = -1; 
                TileGridGroup currentGroup = null;
                int currentGroupItemIndex = 0;
                for (int i = 0; i < Items.Count; i++)
                {
                    FrameworkElement container = Items[i] as FrameworkElement;
                    if (container == null)
                        container = ItemContainerGenerator.ContainerFromItem(Items[i]) as FrameworkElement;
                    if (container == null)
                        continue;

                    // Only containers whose DataContext is a tile view model are positioned; all
                    // others keep their current Grid settings.
                    if (container.DataContext is TileItemLayoutBase)
                    {
                        var item = (TileItemLayoutBase)container.DataContext;
                        if (currentGroup == null)
                        {
                            groupStartColumn = GetStartColumn(item.TileGroup);
                            currentGroup = item.TileGroup;
                            currentGroupItemIndex = 0;
                        }
                        else if(currentGroup != item.TileGroup)
                        {
                            // We switched groups, update state and reset group item index
                            groupStartColumn = GetStartColumn(item.TileGroup);
                            currentGroup = item.TileGroup;
                            currentGroupItemIndex = 0;
                        }

                        // Guards the divisions below against a group with zero Rows.
                        if (item.TileGroup.Rows > 0)
                        {
                            // Worked example: rowCount 6 and group Rows 3 give rowSpan 2. Item
                            // index 4 then goes to row (4 % 3) * 2 = 2 and column start + 4 / 3 =
                            // start + 1, spanning rows 2 and 3.
                            int rowSpan = rowCount / item.TileGroup.Rows;
                            int columnSpan = 1;

                            int row = (currentGroupItemIndex % item.TileGroup.Rows) * rowSpan;
                            int column = groupStartColumn + (currentGroupItemIndex / item.TileGroup.Rows);

                            Grid.SetRow(container, row);
                            Grid.SetColumn(container, column);
                            Grid.SetRowSpan(container, rowSpan);
                            Grid.SetColumnSpan(container, columnSpan);

                            currentGroupItemIndex++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums the Columns of all groups before this one in Groups. A group that is not in Groups
        /// gets IndexOf -1, so the loop does not run and the start column is 0.
        /// </summary>
        private int GetStartColumn(TileGridGroup group)
        {
            int startColumn = 0;
            int index = Groups.IndexOf(group);
            for (int i = 0; i < index; i++)
            {
                startColumn += Groups[i].Columns;
            }

            return startColumn;
        }


        private Grid _itemsGrid;
        /// <summary>
        /// Looked up lazily through FindChild and cached once found. It stays null, and is searched
        /// for again on the next read, until the template has produced a presenter that contains a
        /// Grid.
        /// </summary>
        public Grid ItemsGrid
        {
            get
            {
                if (_itemsGrid == null)
                {
                    var presenter = this.FindChild<ItemsPresenter>();
                    if (presenter != null)
                    {
                        
                        _itemsGrid = presenter.FindChild<Grid>();
                    }
                }

                return _itemsGrid;
            }
        }        
    }
}
