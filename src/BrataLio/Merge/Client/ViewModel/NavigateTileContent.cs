/*
 * A tile view model that asks the host application to navigate to another layout when its command
 * runs.
 */
using BrataLio.Merge.Client.Data.Layout;
using System;
using System.Windows.Input;
using BrataLio.Merge.Client.Internal;

namespace BrataLio.Merge.Client.ViewModel
{
    public class NavigateTileContent : TileItemLayoutContent
    {
        public string LayoutId { get; set; }

        private ICommand _actionCommand;
        /// <summary>
        /// Created once, on first read. When executed, it throws if LayoutFactory.OnTileNavigation
        /// is unset; otherwise it passes Context, LayoutId and Data as filled in by
        /// LayoutFactory.CreateTile.
        /// </summary>
        public ICommand ActionCommand
        {
            get
            {
                if(_actionCommand == null)
                {
                    _actionCommand = new RelayCommand(() =>
                        {
                            if (LayoutFactory.OnTileNavigation == null)
                                throw new InvalidOperationException("LayoutFactory.OnTileNavigation is not set!");
                            LayoutFactory.OnTileNavigation(Context, LayoutId, Data);
                        });
                }
                return _actionCommand;
            }
        }
    }
}
