/*
 * Turns deserialized layout and tile data into view models. Layout items are dispatched by runtime
 * type to each content class's FromLayoutData, and shared fields and backgrounds are then copied
 * on; tiles are dispatched by their Kind string. The static delegates are hooks set by the host
 * application: some are required before use, some replace a default builder, and others are read
 * by tile view models such as NavigateTileContent when their commands run. FromXmlStream is the
 * entry point from raw XML and yields an empty collection on failure.
 */
using System.IO;
using BrataLio.Merge.Client.Data;
using BrataLio.Merge.Client.Data.Layout;
using BrataLio.Merge.Client.Data.Responses;
using BrataLio.Merge.Client.Service;
using System;

namespace BrataLio.Merge.Client.ViewModel
{
    public static class LayoutFactory
    {
        /// <summary>
        /// Required for data tiles; CreateTile throws if it is unset when a data tile is met.
        /// </summary>
        public static CreateDataTileHandler CreateDataTile { get; set; }
        public static CreateCommandTileHandler CreateCommandTile { get; set; }
        public static DataTileActionHandler OnDataAction { get; set; }
        /// <summary>
        /// Optional; when it is null, custom layouts are built by
        /// CustomLayoutContent.FromLayoutData.
        /// </summary>
        public static CreateCustomLayoutHandler CreateCustomLayout { get; set; }

        public static LongListItemsRequestHandler OnLongListItemsRequest { get; set; }
        public static LongListOptionHandler OnLongListOption { get; set; }

        public static CommandTileActionHandler OnTileCommand { get; set; }
        /// <summary>
        /// Read when a navigation tile's command runs, not when tiles are built.
        /// </summary>
        public static NavTileActionHandler OnTileNavigation { get; set; }

        public static LayoutContentBase CreateLayoutContentFromLayoutResponse(LayoutItem layoutItem)
        {
            return FromLayoutDataItem(layoutItem);
        }


        /// <summary>
        /// Kind is matched without regard to case. Empty or "none" builds a data tile through the
        /// required CreateDataTile; "command" uses CreateCommandTile or a default
        /// CommandTileContent; "navigation" builds a NavigateTileContent. Common fields are then
        /// copied from ItemData.
        /// </summary>
        internal static TileItemLayoutContent CreateTile(TileItem item)
        {
            TileItemLayoutContent tile = null;

            if (item != null)
            {
                if (string.IsNullOrEmpty(item.Kind) || item.Kind.Equals("none", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (CreateDataTile == null)
                        throw new InvalidOperationException("LayoutFactory.CreateDataTile is not set, cannot create data item tile!");
                    tile = CreateDataTile(item);
                }
                else if (item.Kind.Equals("command", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (CreateCommandTile == null)
                        tile = new CommandTileContent { Action = item.CommandAction, Data = item.ItemData };
                    else
                        tile = CreateCommandTile(item);
                }
                else if (item.Kind.Equals("navigation", StringComparison.InvariantCultureIgnoreCase))
                {
                    tile = new NavigateTileContent {LayoutId = item.NavigateLayoutId, Data = item.ItemData, Context = item.Context};
                }
            }
            SetCommonTileProperties(tile, item);

            return tile;
        }
        private static void SetCommonTileProperties(TileItemLayoutContent content, TileItem item)
        {
            content.Title = item.ItemData.Title;
            content.SubTitle = item.ItemData.SubTitle;
            // A non-empty image string must be an absolute URI, because the Uri constructor throws
            // otherwise; an empty string means no image.
            content.ImageUri = string.IsNullOrEmpty(item.ItemData.ImageUri) ? null : new Uri(item.ItemData.ImageUri, UriKind.Absolute);
            content.Image2Uri = string.IsNullOrEmpty(item.ItemData.Image2Uri) ? null : new Uri(item.ItemData.Image2Uri, UriKind.Absolute);
            content.IconId = item.ItemData.IconId;
            content.VuiText = item.ItemData.VuiText;
            bool isimageexplicit;
            // Missing or unparsable text defaults to true, so "false" gives false but "no" gives
            // true.
            if (!bool.TryParse(item.ItemData.IsImageExplicit, out isimageexplicit))
                isimageexplicit = true;
            content.IsImageExplicit = isimageexplicit;
        }

        internal static LayoutContentBase FromLayoutDataItem(LayoutItem layoutItem)
        {
            LayoutContentBase layoutContent;
            // Types are checked in the order pivot, tile grid, long list, custom. Any other type
            // yields null, which FromLayoutResponse then drops.
            if (layoutItem is PivotLayout)
                layoutContent = PivotLayoutContent.FromLayoutData((PivotLayout)layoutItem);
            else
            if (layoutItem is TileGridLayout)
                layoutContent = TileGridLayoutContent.FromLayoutData((TileGridLayout)layoutItem);
            else
                if (layoutItem is LongListLayout)
                    layoutContent = LongListLayoutContent.FromLayoutData((LongListLayout) layoutItem);
                else
            if (layoutItem is CustomLayout)
            {
                // A host-supplied builder handles custom layouts entirely; the default builder is
                // used only when none is set.
                if (CreateCustomLayout == null)
                    layoutContent = CustomLayoutContent.FromLayoutData((CustomLayout)layoutItem);
                else
                    layoutContent = CreateCustomLayout((CustomLayout)layoutItem);
            }
            else
                layoutContent = null;

            if (layoutContent != null)
            {
                // Shared fields are copied after building, so they overwrite any values
                // FromLayoutData or the custom builder set; Data keeps the source item.
                layoutContent.Id = layoutItem.Id;
                layoutContent.Tag = layoutItem.Tag;
                layoutContent.Data = layoutItem;
                var titled = layoutContent as TitledLayoutContentBase;
                if (titled != null)
                {
                    titled.Title = layoutItem.Title;
                    titled.SubTitle = layoutItem.SubTitle;
                    Uri normal;
                    // A background is set only when its string parses as an absolute URI;
                    // otherwise the property keeps whatever value the builder gave it.
                    if (!string.IsNullOrEmpty(layoutItem.BackgroundUri) && Uri.TryCreate(layoutItem.BackgroundUri, UriKind.Absolute, out normal))
                        titled.NormalBackgroundUri = normal;
                    Uri widescreen;
                    if (!string.IsNullOrEmpty(layoutItem.WidescreenBackgroundUri) && Uri.TryCreate(layoutItem.WidescreenBackgroundUri, UriKind.Absolute, out widescreen))
                        titled.WidescreenBackgroundUri = widescreen;
                    bool isbgexplicit;
                    // Same rule as for tiles: the background counts as explicit unless the text
                    // parses as false.
                    if (!bool.TryParse(layoutItem.IsBackgroundExplicit, out isbgexplicit))
                        isbgexplicit = true;
                    titled.IsBackgroundExplicit = isbgexplicit;
                }
            }

            return layoutContent;
        }

        internal static LayoutCollection FromLayoutResponse(LayoutResponse layoutsData)
        {
            var results = new LayoutCollection();
            // A response with no Layouts list gives an empty collection.
            if (layoutsData.Layouts != null)
                foreach (var layoutItem in layoutsData.Layouts)
                {
                    LayoutContentBase layoutContent = FromLayoutDataItem(layoutItem);
                    if (layoutContent != null)
                        results.Add(layoutContent);
                }
            return results;
        }

        internal static LayoutCollection FromXmlStream(Stream stream)
        {
            LayoutResponse layoutsData = null;
            // Any exception during parsing is swallowed, and the caller gets an empty collection,
            // the same result as a response with no layouts.
            try
            {
                layoutsData = MergeServiceRequests.GetLayoutDataFromStream(stream);
            }
            catch
            { }
            return layoutsData != null
                       ? FromLayoutResponse(layoutsData)
                       : new LayoutCollection();
        }
    }
}
