/*
 * ICommand that runs a supplied Action and checks an optional Func<bool> predicate. With no
 * predicate the command can always execute. DataTileBase builds one lazily for its ActionCommand.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using BrataLio.Merge.Client.ViewModel;

namespace BrataLio.Merge.Client.Internal
{
    class RelayCommand : MergeViewModelBase ,ICommand
    {
        
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        public RelayCommand(Action execute) : this(execute, null)
        {}

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Nothing raises CanExecuteChanged automatically, so callers must call this after the
        /// predicate's inputs change.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute();
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The command parameter is ignored here and in CanExecute.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
