/*
 * Tile view model base adding the owning tile group, an IsEnabled flag that starts true, and item
 * data.
 */
using System.Xml.Serialization;
using BrataLio.Merge.Client.Data;
using BrataLio.Merge.Client.Data.Layout;

namespace BrataLio.Merge.Client.ViewModel
{
    public abstract class TileItemLayoutBase : LayoutContentBase
    {
        private bool _isEnabled = true;
        public TileGridGroup TileGroup { get; internal set; }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    NotifyPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Hides LayoutContentBase.Data: through this type Data is the ItemData, but through a
        /// LayoutContentBase reference it is still the layout item. Setting it raises no
        /// notification.
        /// </summary>
        public ItemData Data { get; set; }
    }
}
