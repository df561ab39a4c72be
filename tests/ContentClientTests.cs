/*
 * Exercises the content client against a local content server that is started once per process and
 * shared by every test here. Content.Start points MergeServiceRequests at that server and resets
 * the three LayoutFactory Create hooks, so each test begins from the same factory state whatever
 * an earlier test assigned. Tests issue GetLayout, GetItems and GetItem calls, block on a Waiter
 * until the callback arrives, and check the resulting view models, the query text the server
 * recorded, the tile action hooks, the background choice by screen shape, and the cache. Static
 * state that would leak into later tests, such as the screen size and CacheManager.IsEnabled, is
 * put back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using BrataLio.Merge.Client.Data;
using BrataLio.Merge.Client.Service;
using BrataLio.Merge.Client.ViewModel;
using BrataLio.Xbox.ServiceAccess;
using ContentService;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The content service stand-in, started once in this process, and the app's usual hooks.
    /// </summary>
    static class Content
    {
        /// <summary>
        /// Created only by the first Start call and reused afterwards, so the port and Url stay the
        /// same for the whole process.
        /// </summary>
        private static ContentServer _server;
        /// <summary>
        /// Base address ending in a slash, set together with _server; the analytics tests also use
        /// it as a proxy address.
        /// </summary>
        public static string Url;

        /// <summary>
        /// Re-initializes the request base URL and the factory hooks on every call, not just the
        /// first. A test such as BundledSampleDataIsReadWithoutTheNetwork points the client at
        /// another port, and tests that assign the Create hooks depend on this reset.
        /// </summary>
        public static ContentServer Start()
        {
            if (_server == null)
            {
                int port = App.FreePort();
                Url = "http://127.0.0.1:" + port + "/";
                _server = new ContentServer(port);
                _server.Start();
            }
            MergeServiceRequests.Initialize(Url);
            // The default data tile only wraps the item data, so tests can cast grid items to
            // DataTileBase and read Data. With the other two hooks null, the first test expects
            // plain CommandTileContent and CustomLayoutContent objects.
            LayoutFactory.CreateDataTile = item => new DataTileBase { Data = item.ItemData };
            LayoutFactory.CreateCommandTile = null;
            LayoutFactory.CreateCustomLayout = null;
            return _server;
        }

        /// <summary>
        /// Requests every given id in one GetLayout call, blocks until the callback, and fails the
        /// test unless the result succeeded. Callers index the returned list in the order the ids
        /// were passed.
        /// </summary>
        public static List<LayoutContentBase> Layouts(params string[] ids)
        {
            var waiter = new Waiter<LayoutWebResult>();
            MergeServiceRequests.GetLayout(new GetLayoutOptions { LayoutIds = ids.ToList() }, waiter.Set);
            Assert.True(waiter.Wait().IsSuccessful);
            return waiter.Result.Item;
        }
    }

    /// <summary>
    /// An empty TitledLayoutContentBase subclass, used both as the CreateCustomLayout result and as
    /// a directly built page in the background test.
    /// </summary>
    class AboutPage : TitledLayoutContentBase
    {
    }

    public class ContentClientTests
    {
        [Fact]
        public void LayoutsBecomeTheirViewModels()
        {
            Content.Start();
            // Both layouts arrive in one response; index 0 is home and index 1 is about.
            var layouts = Content.Layouts("home", "about");

            var home = Assert.IsType<PivotLayoutContent>(layouts[0]);
            // SelectedIndex 0 agrees with the first pivot being the one flagged as selected.
            Assert.Equal(new object[] { "home", "Home", "start", 0 }, new object[] { home.Id, home.Title, home.Tag, home.SelectedIndex });
            // At the 1280x720 screen size that the background test restores, BackgroundUri
            // resolves to the wide image.
            Assert.Equal(new Uri("http://example.com/home-wide.jpg"), home.BackgroundUri);
            Assert.Equal(new[] { "Featured", "All games" }, home.Pivots.Select(p => p.Name));
            Assert.True(home.Pivots[0].IsSelected);

            // The first pivot holds a tile grid with a fixed 800x300 size and two groups.
            var grid = Assert.IsType<TileGridLayoutContent>(home.Pivots[0].LayoutContent);
            Assert.Equal(800, grid.Width);
            Assert.Equal(300, grid.Height);
            Assert.Equal(2, grid.Groups.Count);
            // Items lists the tiles of all groups in one sequence: a navigate tile, a command
            // tile, a data tile, then a carousel.
            var nav = Assert.IsType<NavigateTileContent>(grid.Items[0]);
            Assert.Equal(new[] { "all", "browse", "Browse all games" }, new[] { nav.LayoutId, nav.Context, nav.Title });
            Assert.Equal("search", Assert.IsType<CommandTileContent>(grid.Items[1]).Action);
            Assert.Equal(new Uri("http://example.com/g1.jpg"), Assert.IsType<DataTileBase>(grid.Items[2]).ImageUri);
            // Each tile knows its TileGroup: the navigate tile's group spans 2 rows and the
            // carousel's group 1 column.
            Assert.Equal(2, grid.Items[0].TileGroup.Rows);
            var carousel = Assert.IsType<CarouselTileItemLayoutContent>(grid.Items[3]);
            // The carousel's children are built by CreateDataTile, so their ids are read through
            // Data.
            Assert.Equal(new[] { "a1", "a2" }, carousel.Items.Select(t => ((DataTileBase)t).Data.Id));
            Assert.Equal(1, carousel.TileGroup.Columns);

            var list = Assert.IsType<LongListLayoutContent>(home.Pivots[1].LayoutContent);
            Assert.Equal(new object[] { "all", "All games", 2 }, new object[] { list.Id, list.Title, list.Rows });

            // With CreateCustomLayout null, the about layout becomes a CustomLayoutContent that
            // carries its context and the DataItem title.
            var about = Assert.IsType<CustomLayoutContent>(layouts[1]);
            Assert.Equal(new[] { "about-page", "About this app" }, new[] { about.Context, about.DataItem.Title });

            // A selected flag that is not true or false leaves its pivot unselected.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "flags.xml"), "<Response xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Layouts>"
                + "<Layout xsi:type=\"PivotLayout\" Id=\"flags\"><Items><PivotItem Title=\"A\" IsSelected=\"1\" /><PivotItem Title=\"B\" IsSelected=\"true\" /></Items></Layout></Layouts></Response>");
            // The XML is written into AppContext.BaseDirectory and named by FakeResourcePath under
            // the same relative name.
            var flags = new Waiter<LayoutWebResult>();
            MergeServiceRequests.GetLayout(new GetLayoutOptions { LayoutId = "flags", FakeResourcePath = "flags.xml" }, flags.Set);
            var pivots = Assert.IsType<PivotLayoutContent>(flags.Wait().Item.Single());
            // Pivot A has IsSelected="1" and B has "true", so A ends up false and SelectedIndex is
            // 1, pointing at B.
            Assert.Equal(new object[] { 1, false }, new object[] { pivots.SelectedIndex, pivots.Pivots[0].IsSelected });
        }

        [Fact]
        public void ItemsAnswerExactlyTheOptions()
        {
            var server = Content.Start();
            // Every option is set so that the recorded request and the single returned item show
            // each option being applied.
            var options = new GetItemsOptions
            {
                Region = "eu", Text = "O", Take = 1, Skip = 1, SortById = "SubTitle", IsAscending = true,
                GroupIds = new List<string> { "games", "apps" }, AnyGroup = true, FilterById = "new", IsExtended = true
            };
            var waiter = new Waiter<ItemsWebResult>();
            MergeServiceRequests.GetItems(options, waiter.Set);

            // Titles with an "o" in the new items of either group, by year: 2008, 2012, 2013; the second of them.
            var response = waiter.Wait().Item;
            // Skip 1 and Take 1 leave only g3. HasMore is the string "true" because a third match
            // lies beyond Skip + Take = 2.
            Assert.Equal(new[] { "g3" }, response.Items.Select(i => i.Id));
            Assert.Equal("true", response.HasMore);
            // The server keeps each request URL. The last one carries the region and the extended
            // flag, written as "True" in bool.ToString casing.
            Assert.Contains("region=eu", server.Requests.Last());
            Assert.Contains("extended=True", server.Requests.Last());
        }

        [Fact]
        public void OneItemByIdOrTitle_AndAMissingOneIsAnError()
        {
            Content.Start();
            // All three requests are issued before the first Wait, so each Waiter collects its own
            // result regardless of the order of completion.
            var byId = new Waiter<ItemWebResult>();
            MergeServiceRequests.GetItem(new GetItemOptions { Id = "g2" }, byId.Set);
            var byTitle = new Waiter<ItemWebResult>();
            MergeServiceRequests.GetItem(new GetItemOptions { Title = "Bright Notes" }, byTitle.Set);
            var missing = new Waiter<ItemWebResult>();
            // With IsPromptingRetry false, the failure is expected to reach the callback's Error.
            MergeServiceRequests.GetItem(new GetItemOptions { Id = "nope", IsPromptingRetry = false }, missing.Set);

            Assert.Equal("Arctic Drift", byId.Wait().Item.Item.Title);
            Assert.Equal("a2", byTitle.Wait().Item.Item.Id);
            // A missing id comes back as status 404, with a description that names the id.
            Assert.Equal(404, missing.Wait().Error.StatusCode);
            Assert.Equal("Item id nope not found", missing.Result.Error.StatusDescription);
        }

        [Fact]
        public void BundledSampleDataIsReadWithoutTheNetwork()
        {
            Content.Start();
            // Repoints the client at a freshly chosen free port that no server was started on, so
            // all three results must come from the files named by FakeResourcePath.
            MergeServiceRequests.Initialize("http://127.0.0.1:" + App.FreePort() + "/");
            var layout = new Waiter<LayoutWebResult>();
            MergeServiceRequests.GetLayout(new GetLayoutOptions { LayoutId = "home", FakeResourcePath = "data/layouts.xml" }, layout.Set);
            var items = new Waiter<ItemsWebResult>();
            MergeServiceRequests.GetItems(new GetItemsOptions { FakeResourcePath = "data/items.xml" }, items.Set);
            var item = new Waiter<ItemWebResult>();
            MergeServiceRequests.GetItem(new GetItemOptions { Id = "g3", FakeResourcePath = "data/item.xml" }, item.Set);

            Assert.IsType<PivotLayoutContent>(layout.Wait().Item[0]);
            // The bundled items file holds six items.
            Assert.Equal(6, items.Wait().Item.Items.Count);
            Assert.Equal("Mosaic Quest", item.Wait().Item.Item.Title);
        }

        [Fact]
        public void LongListLoadsWithItsDefaultsAndReloadsWithAChosenOption()
        {
            var server = Content.Start();
            var list = (LongListLayoutContent)Content.Layouts("all")[0];
            // The list's defaults come from the layout data: sorted by Title and filtered by
            // "new".
            Assert.Equal(new[] { "Title", "new" }, new[] { list.DefaultSortOption.Id, list.DefaultFilterOption.Id });
            Assert.True(list.HasSortOptions && list.HasFilterOptions);
            var busy = new List<bool>();
            // Records IsBusy at each change: true when loading starts, false when it ends, giving
            // exactly [true, false].
            list.PropertyChanged += (s, e) => { if (e.PropertyName == "IsBusy") busy.Add(list.IsBusy); };
            // An auto-reset event, so each WaitOne consumes exactly one Updated signal.
            var updated = new AutoResetEvent(false);
            list.Updated += (s, e) => updated.Set();

            list.UpdateItems();
            Assert.True(updated.WaitOne(10000));
            Assert.True(list.HasItems);
            Assert.Equal(new[] { "Nebula Run", "Mosaic Quest", "Copper Canyon" }, list.Items.Select(t => ((DataTileBase)t).Title));
            Assert.Equal(new[] { true, false }, busy);

            // Assigning SelectedSortOption alone triggers a reload. The second Updated signal, and
            // a last request that carries sortBy=SubTitle with the unchanged filterBy=new, confirm
            // it.
            list.SelectedSortOption = list.SortOptions[1];
            Assert.True(updated.WaitOne(10000));
            Assert.Contains("sortBy=SubTitle", server.Requests.Last());
            Assert.Contains("filterBy=new", server.Requests.Last());
            // Sorted by SubTitle, the same three items come back as g3, g1, g4.
            Assert.Equal(new[] { "g3", "g1", "g4" }, list.Items.Select(t => ((DataTileBase)t).Data.Id));

            var kinds = new List<LongListOptionKind>();
            // The two commands report the kind of option chosen through OnLongListOption, in call
            // order.
            LayoutFactory.OnLongListOption = (content, kind) => kinds.Add(kind);
            list.ChangeSortCommand.Execute(null);
            list.ChangeFilterCommand.Execute(null);
            Assert.Equal(new[] { LongListOptionKind.Sort, LongListOptionKind.Filter }, kinds);
        }

        [Fact]
        public void TileActionsReachTheirHooks_AndFactoryHooksAreUsed()
        {
            Content.Start();
            // The "custom " prefix later shows up in the recorded call, which proves the hook
            // built the tile.
            LayoutFactory.CreateCommandTile = item => new CommandTileContent { Action = "custom " + item.CommandAction, Data = item.ItemData };
            LayoutFactory.CreateCustomLayout = layout => new AboutPage();
            var layouts = Content.Layouts("featured", "about");
            var grid = (TileGridLayoutContent)layouts[0];
            var calls = new List<string>();
            // The command hook records the action and the item id; the navigation hook records the
            // context, the layout id and the item id.
            LayoutFactory.OnTileCommand = (action, item) => calls.Add(action + " " + item.Id);
            LayoutFactory.OnTileNavigation = (context, layoutId, item) => calls.Add(context + " " + layoutId + " " + item.Id);

            ((NavigateTileContent)grid.Items[0]).ActionCommand.Execute(null);
            ((CommandTileContent)grid.Items[1]).ActionCommand.Execute(null);
            // The navigate tile gives context "browse", layout "all" and item "browse"; the
            // command tile gives action "custom search" and item "search".
            Assert.Equal(new[] { "browse all browse", "custom search search" }, calls);
            // The custom page's Title is "About", not the DataItem title "About this app" that the
            // first test reads.
            Assert.Equal("About", Assert.IsType<AboutPage>(layouts[1]).Title);

            LayoutFactory.OnTileCommand = null;
            // With no command hook assigned, executing a command tile throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => ((CommandTileContent)grid.Items[1]).ActionCommand.Execute(null));
        }

        [Fact]
        public void DataTileHandsItsItemToOnDataAction()
        {
            Content.Start();
            // The third item of the "featured" grid is the data tile for g1.
            var tile = (DataTileBase)((TileGridLayoutContent)Content.Layouts("featured")[0]).Items[2];
            string id = null;
            ItemData data = null;
            LayoutFactory.OnDataAction = (i, d) => { id = i; data = d; };

            tile.ActionCommand.Execute(null);
            Assert.Equal("g1", id);
            // The hook receives the tile's own ItemData instance.
            Assert.Same(tile.Data, data);

            LayoutFactory.OnDataAction = null;
            // Executing the data tile with no OnDataAction hook throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => tile.ActionCommand.Execute(null));
        }

        [Fact]
        public void BackgroundFollowsTheScreenShape_AndAWidescreenChangeRefreshesIt()
        {
            // The screen object is process-wide, so the finally block puts back the 1280x720 size
            // that the other tests assume.
            var screen = Application.Current.Host.Content;
            var normal = new Uri("http://example.com/4x3.jpg");
            var wide = new Uri("http://example.com/16x9.jpg");
            var page = new AboutPage { NormalBackgroundUri = normal };
            var raised = new List<string>();
            page.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            try
            {
                // With only the normal image set, that image is used even on the widescreen
                // default.
                Assert.Equal(normal, page.BackgroundUri);
                page.WidescreenBackgroundUri = wide;
                // Setting WidescreenBackgroundUri raises a change only for BackgroundUri, once.
                Assert.Equal(new[] { "BackgroundUri" }, raised);
                Assert.Equal(wide, page.BackgroundUri);

                // 640x480 is a 4:3 shape, so the normal image wins; once the normal image is
                // cleared, the wide one is the fallback.
                screen.ActualWidth = 640;
                screen.ActualHeight = 480;
                Assert.Equal(normal, page.BackgroundUri);
                page.NormalBackgroundUri = null;
                Assert.Equal(wide, page.BackgroundUri);
            }
            finally
            {
                screen.ActualWidth = 1280;
                screen.ActualHeight = 720;
            }
        }

        [Fact]
        public void ASecondIdenticalRequestIsAnsweredFromTheCache()
        {
            var server = Content.Start();
            // A fresh GUID as the region makes these requests distinct from any earlier cache
            // entry or server log line.
            string region = Guid.NewGuid().ToString("N");
            // IsEnabled is static, so the finally block turns it back off for the other tests.
            CacheManager.IsEnabled = true;
            try
            {
                for (int i = 0; i < 2; i++)
                {
                    var layout = new Waiter<LayoutWebResult>();
                    MergeServiceRequests.GetLayout(new GetLayoutOptions { LayoutId = "about", Region = region }, layout.Set);
                    var items = new Waiter<ItemsWebResult>();
                    MergeServiceRequests.GetItems(new GetItemsOptions { GroupId = "apps", Region = region }, items.Set);
                    var item = new Waiter<ItemWebResult>();
                    MergeServiceRequests.GetItem(new GetItemOptions { Id = "g4", Region = region }, item.Set);

                    Assert.Equal("about", layout.Wait().Item[0].Id);
                    Assert.Equal(3, items.Wait().Item.Items.Count);
                    Assert.Equal("Copper Canyon", item.Wait().Item.Item.Title);
                }
                // Two rounds of three requests reach the server only 3 times, so every request in
                // the second round was answered from the cache.
                Assert.Equal(3, server.Requests.Count(r => r.Contains(region)));

                // Two title lookups in the same region must each return their own item, not a
                // cached answer for the other title.
                foreach (var title in new[] { "Bright Notes", "Daily Forecast" })
                {
                    var byTitle = new Waiter<ItemWebResult>();
                    MergeServiceRequests.GetItem(new GetItemOptions { Title = title, Region = region }, byTitle.Set);
                    Assert.Equal(title, byTitle.Wait().Item.Item.Title);
                }
            }
            finally
            {
                CacheManager.IsEnabled = false;
            }
        }
    }
}
