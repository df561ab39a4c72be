using BrataLio.Merge.Client.Data.Layout.ContentData;

namespace BrataLio.Merge.Client.Data.Layout
{
    public class TileGroupData
    {
        public TileGrid TileGrid { get; set; }
    }
}
