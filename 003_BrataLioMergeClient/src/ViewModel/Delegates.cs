using BrataLio.Merge.Client.ViewModel;

namespace BrataLio.Merge.Client.ViewModel
{
    /// <summary>
    /// Called by command tiles with the action name and the item data.
    /// </summary>
    public delegate void CommandTileActionHandler(string action, object data);
    /// <summary>
    /// Called by navigation tiles with the target layout id.
    /// </summary>
    public delegate void NavTileActionHandler(string context, string layoutId, object data);
}
