/*
 * Holds the view-model state of a list of tiles for one group: its title, row count, sort and
 * filter choices, and the tiles currently shown. FromLayoutData builds an instance from layout
 * data, reading sort and filter options from the group item's first data item. Changing the
 * selected sort or filter, or calling UpdateItems, queues one refresh on the dispatcher. That
 * refresh cancels any pending items request, asks MergeServiceRequests for items using the chosen
 * or default options, and rebuilds Items from the reply. Static LayoutFactory hooks are called
 * before each request and when the user asks to change sort or filter.
 */
using BrataLio.Merge.Client.Data;
using BrataLio.Merge.Client.Data.Layout;
using BrataLio.Merge.Client.Data.Responses;
using BrataLio.Merge.Client.Service;
using BrataLio.Merge.Client.Internal;
using BrataLio.Xbox.ServiceAccess;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace BrataLio.Merge.Client.ViewModel
{
    public class LongListLayoutContent : TitledLayoutContentBase
    {
        bool _isBusy;
        bool _hasItems;
        Option _selectedSortOption;
        Option _selectedFilterOption;
        ICommand _changeSortCommand;
        ICommand _changeFilterCommand;
        ObservableCollection<TileItemLayoutBase> _items;

        /// <summary>
        /// Copies title and id and clamps Rows to at least 1, so a Rows of 0 or -3 becomes 1. It
        /// starts with an empty Items collection and fetches nothing.
        /// </summary>
        internal static LongListLayoutContent FromLayoutData(LongListLayout tileLayout)
        {
            LongListLayoutContent c = new LongListLayoutContent();
            c.Title = tileLayout.Title;
            c.Id = tileLayout.Id;
            c.Rows = tileLayout.Rows > 0 ? tileLayout.Rows : 1;

            ItemData groupItem = tileLayout.GroupItem;
            c.GroupItem = groupItem;
            c.Items = new ObservableCollection<TileItemLayoutBase>();
            // Options come only from the group item's first data item, and only when it is a
            // Group. Otherwise both option lists stay null and both Has flags stay false.
            Group group = groupItem != null && groupItem.DataItems != null && groupItem.DataItems.Count > 0 ? groupItem.DataItems[0] as Group : null;

            if (group != null)
            {
                // While _dontUpdate is true, setting either selected option records the value
                // without queuing a refresh; it is cleared once both option lists are built.
                c._dontUpdate = true;

                if (group.FilterOptions != null && group.FilterOptions.Options != null)
                {
                    c.FilterOptions = new ObservableCollection<Option>();
                    foreach (Option option in group.FilterOptions.Options)
                    {
                        c.FilterOptions.Add(option);
                        // Every option whose Id equals the default id is assigned, so if ids
                        // repeat, the last match becomes the default.
                        if (option.Id == group.FilterOptions.Default)
                        {
                            c.DefaultFilterOption = option;
                        }
                    }

                    if (c.DefaultFilterOption == null && c.FilterOptions.Count > 0)
                    {
                        // Falls back to the first option when none matches the default id; an
                        // empty options list leaves no default.
                        c.DefaultFilterOption = c.FilterOptions[0];
                    }

                    // True whenever the Options list is non-null, even if it is empty.
                    c.HasFilterOptions = true;
                }

                if (group.SortOptions != null && group.SortOptions.Options != null)
                {
                    c.SortOptions = new ObservableCollection<Option>();
                    foreach (Option option in group.SortOptions.Options)
                    {
                        c.SortOptions.Add(option);
                        if (option.Id == group.SortOptions.Default)
                        {
                            c.DefaultSortOption = option;
                        }
                    }

                    if (c.DefaultSortOption == null && c.SortOptions.Count > 0)
                    {
                        c.DefaultSortOption = c.SortOptions[0];
                    }

                    c.HasSortOptions = true;
                }

                c._dontUpdate = false;
            }

            return c;
        }

        public bool HasSortOptions { get; protected set; }
        public bool HasFilterOptions { get; protected set; }

        /// <summary>
        /// Used by OnUpdateItems whenever the matching selected option is null.
        /// </summary>
        public Option DefaultFilterOption { get; private set; }
        public Option DefaultSortOption { get; private set; }

        /// <summary>
        /// True from the start of a refresh until its reply is processed; the setter notifies only
        /// on an actual change.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            protected set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    NotifyPropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// Becomes false on a failed reply or a null item list; otherwise it is true only when the
        /// reply holds at least one item.
        /// </summary>
        public bool HasItems
        {
            get { return _hasItems; }
            protected set
            {
                if (_hasItems != value)
                {
                    _hasItems = value;
                    NotifyPropertyChanged("HasItems");
                }
            }
        }

        public ObservableCollection<Option> SortOptions { get; private set; }

        public ObservableCollection<Option> FilterOptions { get; private set; }

        /// <summary>
        /// A changed selection notifies and then queues a refresh unless _dontUpdate is set.
        /// Assigning the same option again does nothing.
        /// </summary>
        public Option SelectedSortOption
        {
            get { return _selectedSortOption; }
            set
            {
                if (_selectedSortOption != value)
                {
                    _selectedSortOption = value;
                    NotifyPropertyChanged("SelectedSortOption");

                    if (!_dontUpdate)
                    {
                        UpdateItems();
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same rules as SelectedSortOption, so a sort change and a filter change in
        /// one dispatcher turn yield a single refresh.
        /// </summary>
        public Option SelectedFilterOption
        {
            get { return _selectedFilterOption; }
            set
            {
                if (_selectedFilterOption != value)
                {
                    _selectedFilterOption = value;
                    NotifyPropertyChanged("SelectedFilterOption");

                    if (!_dontUpdate)
                    {
                        UpdateItems();
                    }
                }
            }
        }
        
        /// <summary>
        /// Created on first access and then cached. Running it passes this list and Sort to
        /// LayoutFactory.OnLongListOption, and throws InvalidOperationException when that hook is
        /// null.
        /// </summary>
        public ICommand ChangeSortCommand
        {
            get
            {
                return _changeSortCommand ?? (_changeSortCommand = new RelayCommand(() =>
                    {
                        if (LayoutFactory.OnLongListOption == null)
                        {
                            throw new InvalidOperationException("LayoutFactory.OnLongListOption needs to be set.");
                        }
                        LayoutFactory.OnLongListOption(this, LongListOptionKind.Sort);
                    }));
            }
        }

        /// <summary>
        /// Filter counterpart of ChangeSortCommand, with the same lazy creation and the same
        /// exception when the hook is unset.
        /// </summary>
        public ICommand ChangeFilterCommand
        {
            get
            {
                return _changeFilterCommand ?? (_changeFilterCommand = new RelayCommand(() =>
                    {
                        if (LayoutFactory.OnLongListOption == null)
                        {
                            throw new InvalidOperationException("LayoutFactory.OnLongListOption needs to be set.");
                        }
                        LayoutFactory.OnLongListOption(this, LongListOptionKind.Filter);
                    }));
            }
        }
        
        /// <summary>
        /// Raised after every reply, successful or not, once Items, HasItems and IsBusy have been
        /// updated.
        /// </summary>
        public event EventHandler Updated;

        /// <summary>
        /// Replaced by a new collection on each reply, so bindings see a PropertyChanged for Items
        /// before the new tiles are added.
        /// </summary>
        public ObservableCollection<TileItemLayoutBase> Items
        {
            get { return _items; }
            set
            {
                if (_items != value)
                {
                    _items = value;
                    NotifyPropertyChanged("Items");
                }
            }
        }

        public int Rows { get; protected set; }

        public ItemData GroupItem { get; protected set; }

        /// <summary>
        /// _updateStarted marks a refresh already queued on the dispatcher. _itemsRequest is the
        /// pending request and is cleared when its reply arrives.
        /// </summary>
        bool _updateStarted;
        bool _needsUpdate;
        IRequestItem _itemsRequest;

        /// <summary>
        /// Coalesces calls: the first call queues OnUpdateItems, and later calls do nothing until
        /// it runs. For example, three calls in one turn produce one request.
        /// </summary>
        public void UpdateItems()
        {
            if (!_updateStarted)
            {
                _updateStarted = true;
                Deployment.Current.Dispatcher.BeginInvoke(OnUpdateItems);
            }
        }

        bool _dontUpdate;

        void OnUpdateItems()
        {
            // Cleared first so that any UpdateItems call made from here on queues a fresh refresh.
            _updateStarted = false;

            // A still-pending request from an earlier refresh is cancelled before a new one is
            // sent.
            if (_itemsRequest != null)
            {
                _itemsRequest.Cancel();
                _itemsRequest = null;
            }

            // Without a group item nothing is requested, and Items, HasItems and IsBusy keep their
            // current values.
            if (GroupItem != null)
            {
                IsBusy = true;

                // Selections override defaults, and with neither the id sent is null. For example,
                // a selected filter with no selected sort takes FilterById from the selection and
                // SortById from DefaultSortOption.
                Option sortOption = SelectedSortOption != null ? SelectedSortOption : DefaultSortOption;
                Option filterOption = SelectedFilterOption != null ? SelectedFilterOption : DefaultFilterOption;
                GetItemsOptions options = new GetItemsOptions
                {
                    FilterById = filterOption != null ? filterOption.Id : null,
                    SortById = sortOption != null ? sortOption.Id : null,
                    GroupId = GroupItem.Id
                };

                // The optional hook sees the final options before the request goes out and is
                // skipped when null.
                if (LayoutFactory.OnLongListItemsRequest != null)
                {
                    LayoutFactory.OnLongListItemsRequest(this, options);
                }

                // The callback handles success and failure alike. It rebuilds Items, sets
                // HasItems, clears IsBusy and the stored request, then raises Updated.
                _itemsRequest = MergeServiceRequests.GetItems(options, (IRequestBase request, ItemsWebResult result) =>
                {
                    Items = new ObservableCollection<TileItemLayoutBase>();
                    // On failure or a null Items list, the new collection stays empty.
                    if (result.IsSuccessful && result.Item.Items != null)
                    {
                        HasItems = result.Item.Items.Count > 0;
                        foreach (ItemData itemData in result.Item.Items)
                        {
                            // Each item is wrapped in a TileItem and turned into tile content by
                            // LayoutFactory.CreateTile, keeping the reply's order.
                            TileItemLayoutContent tileContent = LayoutFactory.CreateTile(new TileItem
                                {
                                    ItemData = itemData
                                });

                            Items.Add(tileContent);
                        }
                    }
                    else
                    {
                        HasItems = false;
                    }

                    IsBusy = false;
                    _itemsRequest = null;
                    if (Updated != null)
                    {
                        Updated(this, EventArgs.Empty);
                    }
                });
            }
        }
    }
}
