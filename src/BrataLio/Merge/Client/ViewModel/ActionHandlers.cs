/*
 * Declares the delegate types and enums that the view-model layer uses as pluggable hooks. They
 * cover building tiles and custom layouts and reacting to command, data and navigation tile
 * actions. They also cover long-list item requests and sort or filter changes.
 */
using BrataLio.Merge.Client.Data;
using BrataLio.Merge.Client.Data.Layout;
using BrataLio.Merge.Client.Service;

namespace BrataLio.Merge.Client.ViewModel
{
    public delegate CommandTileContent CreateCommandTileHandler(TileItem item);

    public enum TileItemKind
    {
        Command,
        Navigation,
        Group,
        Data
    }

    public delegate void CommandTileActionHandler(string action, ItemData data);

    public delegate void DataTileActionHandler(string id, ItemData data);

    public delegate void NavTileActionHandler(string context, string layoutId, ItemData data);

    public delegate DataTileBase CreateDataTileHandler(TileItem item);

    public delegate LayoutContentBase CreateCustomLayoutHandler(CustomLayout layout);

    /// <summary>
    /// Invoked by LongListLayoutContent with itself and the exact request options, just before each
    /// items request is sent.
    /// </summary>
    public delegate void LongListItemsRequestHandler(LongListLayoutContent content, GetItemsOptions options);
    /// <summary>
    /// Invoked by the long list's sort and filter commands, with Sort or Filter as the kind.
    /// </summary>
    public delegate void LongListOptionHandler(LongListLayoutContent content, LongListOptionKind kind);

    public enum LongListOptionKind
    {
        Sort,
        Filter
    }
}
