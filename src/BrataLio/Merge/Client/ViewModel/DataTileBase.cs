/*
 * Links a tile's item to the app-wide LayoutFactory.OnDataAction handler through a RelayCommand
 * that is built on first use and is always enabled.
 */
using System;
using System.Windows;
using System.Windows.Input;
using BrataLio.Merge.Client.Data;
using BrataLio.Merge.Client.Data.Layout;
using BrataLio.Merge.Client.Service;
using BrataLio.Merge.Client.Internal;

namespace BrataLio.Merge.Client.ViewModel
{
    /// <summary>
    /// Tile whose action command runs OnAction, which hands the tile's item to
    /// LayoutFactory.OnDataAction; subclasses may override it.
    /// </summary>
    public class DataTileBase : TileItemLayoutContent
    {
        protected ICommand _actionCommand;
        public ICommand ActionCommand
        {
            get
            {
                // Built on first read and then reused, so every binding sees the same instance.
                if (_actionCommand == null)
                    _actionCommand = new RelayCommand(() => OnAction());
                return _actionCommand;
            }
        }

        protected virtual void OnAction()
        {
            // OnDataAction must be assigned before any tile is activated, or the action throws.
            if (LayoutFactory.OnDataAction == null)
                throw new InvalidOperationException("LayoutFactory.OnDataAction is not set!");
            LayoutFactory.OnDataAction(Data.Id, Data);
        }
    }
}
