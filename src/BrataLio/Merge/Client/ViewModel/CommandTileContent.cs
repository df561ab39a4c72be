/*
 * A tile whose command hands its Action string and item data to the handler in
 * LayoutFactory.OnTileCommand.
 */
using System;
using System.Windows.Input;
using BrataLio.Merge.Client.Data;
using BrataLio.Merge.Client.Internal;

namespace BrataLio.Merge.Client.ViewModel
{
    public class CommandTileContent : TileItemLayoutContent
    {
        protected ICommand _actionCommand;
        /// <summary>
        /// Created on first read and then reused. The handler is looked up each time the command
        /// runs, so it can be set after binding, but running it with no handler set throws
        /// InvalidOperationException.
        /// </summary>
        public ICommand ActionCommand
        {
            get
            {
                if (_actionCommand == null)
                    _actionCommand = new RelayCommand(
                        () =>
                        {
                            if(LayoutFactory.OnTileCommand == null)
                            {
                                throw new InvalidOperationException("LayoutFactory.OnTileCommand is not set!");
                            }
                            // Data is the ItemData property from TileItemLayoutBase, not the layout
                            // item.
                            LayoutFactory.OnTileCommand(Action, Data);
                        });
                return _actionCommand;
            }
        }

        public string Action { get; set; }

    }
}
