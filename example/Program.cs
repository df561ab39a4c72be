// The calling app's part: it starts the app, points the library at the content service, sets the
// factory hooks, shows the layouts it gets as a tree, chooses every tile, loads the long lists and
// asks for one item.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using BrataLio.Merge.Client.Service;
using BrataLio.Merge.Client.ViewModel;
using BrataLio.Xbox.ServiceAccess;

class Program
{
    /// <summary>
    /// Leaf tiles gathered by PrintTile while the layouts are printed; Main later runs each one's
    /// command, so printing must come first.
    /// </summary>
    static readonly List<TileItemLayoutBase> Tiles = new List<TileItemLayoutBase>();
    /// <summary>
    /// Every long list that Print meets, in print order; Main loads only those with a GroupItem.
    /// </summary>
    static readonly List<LongListLayoutContent> LongLists = new List<LongListLayoutContent>();

    static int Main(string[] args)
    {
        // Constructing the application object sets Application.Current and gives it a Host, ahead
        // of every library call below.
        new Application();
        // The first argument, when present, is the service's base address; otherwise port 8080 on
        // this machine, which ContentServer uses when it is given no port.
        MergeServiceRequests.Initialize(args.Length > 0 ? args[0] : "http://127.0.0.1:8080/");
        CacheManager.IsEnabled = true;
        // Each data item becomes a DataTileBase holding its ItemData; the tile loop below relies
        // on this when it casts every tile that is neither a command nor a navigate tile.
        LayoutFactory.CreateDataTile = item => new DataTileBase { Data = item.ItemData };
        // These hooks only print what was asked, so executing every tile below navigates and acts
        // on nothing in this app.
        LayoutFactory.OnTileCommand = (action, item) => Console.WriteLine("command '" + action + "' on " + item.Id);
        LayoutFactory.OnTileNavigation = (context, layoutId, item) => Console.WriteLine("navigate to '" + layoutId + "' (" + context + ") from " + item.Id);
        LayoutFactory.OnDataAction = (id, item) => Console.WriteLine("data tile " + id + ": " + item.Title);
        LayoutFactory.OnLongListOption = (list, kind) => Console.WriteLine("choose a " + kind + " option for " + list.Id);
        // The app's retry prompt: here every failed request is given up at once.
        RetryPromptQueue.ItemAdded += (s, e) =>
        {
            Console.WriteLine("failed: " + string.Join(", ", RetryPromptQueue.GetRetryItems()));
            RetryPromptQueue.Cancel();
        };

        var ids = args.Skip(1).DefaultIfEmpty("home").ToList();
        var layouts = Call<LayoutWebResult>(done => MergeServiceRequests.GetLayout(new GetLayoutOptions { LayoutIds = ids }, done));
        if (!layouts.IsSuccessful)
            return Fail(layouts);
        foreach (var layout in layouts.Item)
            Print(layout, "");

        Console.WriteLine();
        foreach (var tile in Tiles)
        {
            // Every kept tile must be a command, navigate or data tile; any other kind reaches the
            // DataTileBase cast and throws InvalidCastException.
            ICommand command = tile is CommandTileContent ? ((CommandTileContent)tile).ActionCommand
                : tile is NavigateTileContent ? ((NavigateTileContent)tile).ActionCommand
                : ((DataTileBase)tile).ActionCommand;
            command.Execute(null);
        }

        foreach (var list in LongLists.Where(l => l.GroupItem != null))
        {
            // The handler is attached before UpdateItems and the thread waits until Updated fires,
            // so Items is read only after the list has reported its update.
            var updated = new ManualResetEventSlim();
            list.Updated += (s, e) => updated.Set();
            list.UpdateItems();
            updated.Wait();
            Console.WriteLine();
            Console.WriteLine("long list " + list.Id + (list.DefaultSortOption != null ? ", sorted by " + list.DefaultSortOption.Name : "")
                + (list.DefaultFilterOption != null ? ", filter " + list.DefaultFilterOption.Name : "") + ":");
            foreach (TileItemLayoutContent tile in list.Items)
                Console.WriteLine("  " + tile.Title + " (" + tile.SubTitle + ")");
        }

        var item = Call<ItemWebResult>(done => MergeServiceRequests.GetItem(new GetItemOptions { Id = "g3" }, done));
        if (!item.IsSuccessful)
            return Fail(item);
        Console.WriteLine();
        Console.WriteLine("item " + item.Item.Item.Id + ": " + item.Item.Item.Title + " (" + item.Item.Item.SubTitle + ")");
        return 0;
    }

    /// <summary>
    /// Turns a callback-style request into a blocking call: the callback stores the answer and sets
    /// the event the caller waits on. The request object handed to the callback is ignored, and the
    /// wait lasts forever if the callback is never invoked.
    /// </summary>
    static T Call<T>(Action<Action<IRequestBase, T>> request) where T : ResultBase
    {
        T result = null;
        var done = new ManualResetEventSlim();
        request((r, answer) => { result = answer; done.Set(); });
        done.Wait();
        return result;
    }

    static int Fail(ResultBase result)
    {
        Console.WriteLine("request failed: " + result.Error);
        return 1;
    }

    /// <summary>
    /// Each type check is separate, so a layout that matches several prints all their fields on one
    /// line; its children follow two spaces deeper, a pivot's content and a grid's tiles.
    /// </summary>
    static void Print(LayoutContentBase layout, string indent)
    {
        Console.Write(indent + layout.GetType().Name + " " + layout.Id);
        var titled = layout as TitledLayoutContentBase;
        if (titled != null)
            Console.Write(" '" + titled.Title + "' tag=" + layout.Tag + " background=" + titled.BackgroundUri);
        var grid = layout as TileGridLayoutContent;
        if (grid != null)
            Console.Write(" size=" + grid.Width + "x" + grid.Height);
        var pivot = layout as PivotLayoutContent;
        if (pivot != null)
            Console.Write(" selected=" + pivot.SelectedIndex);
        var list = layout as LongListLayoutContent;
        if (list != null)
        {
            Console.Write(" rows=" + list.Rows);
            LongLists.Add(list);
        }
        var custom = layout as CustomLayoutContent;
        if (custom != null)
            Console.Write(" context=" + custom.Context + (custom.DataItem != null ? " item=" + custom.DataItem.Title : ""));
        Console.WriteLine();

        if (pivot != null)
            foreach (var p in pivot.Pivots)
            {
                Console.WriteLine(indent + "  pivot '" + p.Name + "'" + (p.IsSelected ? " (selected)" : ""));
                if (p.LayoutContent != null)
                    Print(p.LayoutContent, indent + "    ");
            }
        if (grid != null)
            foreach (var tile in grid.Items)
                PrintTile(tile, indent + "  ");
    }

    /// <summary>
    /// TileGroup is read without a null check, so each tile needs a group. A carousel prints its
    /// inner tiles one level deeper and is not kept itself, so nested carousels are flattened and
    /// only leaf tiles reach Tiles.
    /// </summary>
    static void PrintTile(TileItemLayoutBase tile, string indent)
    {
        var group = tile.TileGroup;
        var content = tile as TileItemLayoutContent;
        Console.WriteLine(indent + tile.GetType().Name + (content != null ? " '" + content.Title + "'" : "")
            + " in group " + group.ContentGroupId + " (" + group.Columns + "x" + group.Rows + " of " + group.TileWidth + "x" + group.TileHeight + ")");
        var carousel = tile as CarouselTileItemLayoutContent;
        if (carousel != null)
            foreach (var inner in carousel.Items)
                PrintTile(inner, indent + "  ");
        else
            Tiles.Add(tile);
    }
}
