/*
 * Turns TileGridLayout data into a view model of tile groups placed side by side. Each non-null
 * group becomes a TileGridGroup. Grid groups copy their columns and rows. Carousel groups get a
 * 1x1 cell and gather their tiles into one CarouselTileItemLayoutContent. Tiles come from
 * LayoutFactory.CreateTile and go into one flat Items list, each linked back to its group. Width
 * sums the group widths and Height keeps the tallest group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BrataLio.Merge.Client.Data.Layout;

namespace BrataLio.Merge.Client.ViewModel
{
    public class TileGridLayoutContent : TitledLayoutContentBase
    {

        public double Width { get; set; }
        public double Height { get; set; }
        public ObservableCollection<TileItemLayoutBase> Items { get; set; }
        public ObservableCollection<TileGridGroup> Groups { get; set; }
        

        /// <summary>
        /// Items and Groups stay null, not empty, when no group or tile is produced.
        /// </summary>
        internal static TileGridLayoutContent FromLayoutData(TileGridLayout tileLayout)
        {
            var tileGridLayout = new TileGridLayoutContent();

            if (tileLayout.TileGroups != null)
            {
                int index = 0;
                foreach (TileGroup tileGroupData in tileLayout.TileGroups)
                {
                    TileGridGroup tileGridGroup = null;
                    CarouselTileItemLayoutContent carouselItemsGroup = null;
                    // A null entry in TileGroups produces nothing.
                    if (tileGroupData != null)
                    {
                        tileGridGroup = new TileGridGroup();

                        // Any other TileGroup subtype still gets a group, but its Columns and Rows
                        // stay 0, so it adds nothing to Width or Height.
                        if (tileGroupData is TileGridGroupLayout)
                        {
                            tileGridGroup.Columns = (tileGroupData as TileGridGroupLayout).Columns;
                            tileGridGroup.Rows = (tileGroupData as TileGridGroupLayout).Rows;
                        }
                        else if (tileGroupData is CarouselGroupLayout)
                        {
                            carouselItemsGroup = new CarouselTileItemLayoutContent();
                            //The hardcoded values are used in Carousel layout to match carousel's 5 standard layout items.
                            tileGridGroup.Columns = 1;
                            tileGridGroup.Rows = 1;
                            
                        }

                    }

                    if (tileGridGroup != null)
                    {
                        tileGridGroup.ContentGroupId = tileGroupData.ContentGroupId;

                        tileGridGroup.TileWidth = tileGroupData.TileWidth;
                        tileGridGroup.TileHeight = tileGroupData.TileHeight;

                        // Example: two grid groups of 3 columns by 2 rows with 100x120 tiles, then
                        // a carousel with a 400x300 tile. Width is 300+300+400 = 1000 and Height
                        // is max(240, 240, 300) = 300.
                        tileGridLayout.Width += tileGridGroup.TileWidth * tileGridGroup.Columns;
                        tileGridLayout.Height = Math.Max(tileGridLayout.Height, tileGridGroup.TileHeight * tileGridGroup.Rows);

                        if (tileGridLayout.Groups == null)
                            tileGridLayout.Groups = new ObservableCollection<TileGridGroup>();
                        tileGridLayout.Groups.Add(tileGridGroup);

                       
                        if (carouselItemsGroup == null)
                        {
                            if (tileGroupData.Items != null)
                            {
                                foreach (TileItem tileData in tileGroupData.Items)
                                {
                                    var tileMVVM = LayoutFactory.CreateTile(tileData);
                                    // A null from CreateTile skips the group link but is still
                                    // added to Items.
                                    if (tileMVVM != null) tileMVVM.TileGroup = tileGridGroup;

                                    if (tileGridLayout.Items == null)
                                        tileGridLayout.Items = new ObservableCollection<TileItemLayoutBase>();

                                    tileGridLayout.Items.Add(tileMVVM);
                                }
                                
                            }
                        }
                        else   //This is carousel layout
                        {
                            if (tileGroupData.Items != null)
                            {
                                foreach (TileItem tileData in tileGroupData.Items)
                                {
                                    var tileMVVM = LayoutFactory.CreateTile(tileData);
                                    if (tileMVVM != null) tileMVVM.TileGroup = tileGridGroup;

                                    if (carouselItemsGroup.Items == null)
                                        carouselItemsGroup.Items = new ObservableCollection<TileItemLayoutBase>();

                                    carouselItemsGroup.Items.Add(tileMVVM);
                                }

                            }

                            // The carousel goes into Items as a single entry even when its tile
                            // list is null, so each carousel group yields exactly one Items entry.
                            carouselItemsGroup.TileGroup = tileGridGroup;
                            if (tileGridLayout.Items == null)
                                tileGridLayout.Items = new ObservableCollection<TileItemLayoutBase>();

                            tileGridLayout.Items.Add(carouselItemsGroup);
                        }

                    }
                    index++;

                }
            }


            return tileGridLayout;
        }


        static void AddTileItems(IList<TileItem> source, ObservableCollection<TileItemLayoutBase> dest)
        {
            
        }
    }



    /// <summary>
    /// One Items entry standing for a whole carousel group. Its own Items hold that carousel's
    /// tiles.
    /// </summary>
    public class CarouselTileItemLayoutContent : TileItemLayoutBase
    {
        public ObservableCollection<TileItemLayoutBase> Items { get; set; }
    }

    /// <summary>
    /// Plain size data with no change notifications. Every tile of a group holds this same instance
    /// through TileGroup.
    /// </summary>
    public class TileGridGroup
    {
        public double TileWidth { get; set; }
        public double TileHeight { get; set; }
        public int Rows { get; set; }
        public int Columns { get; set; }
        public string ContentGroupId { get; set; }
    }
}
