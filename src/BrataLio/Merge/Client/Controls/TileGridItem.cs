/*
 * Tile container control that fills its cell, lays its content out stretched, and uses the
 * TileGridItem default style.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrataLio.Merge.Client.Controls
{
    public class TileGridItem : ContentControl
    {
        public TileGridItem()
        {
            DefaultStyleKey = typeof(TileGridItem);
            // need these . otherwise we get misalignments
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
            // The container itself is skipped in tab navigation, so keyboard focus moves to the
            // controls inside it.
            IsTabStop = false;
        }
    }
}
