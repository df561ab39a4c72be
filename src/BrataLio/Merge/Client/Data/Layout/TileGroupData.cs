
/*
 * Holder wrapping a single TileGrid value, with no other state.
 */
namespace BrataLio.Merge.Client.Data.Layout
{
    public class TileGroupData
    {
        public TileGrid TileGrid { get; set; }
    }
}
