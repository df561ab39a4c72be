/*
 * An ICommand that forwards Execute and CanExecute to the supplied delegates, casting the untyped
 * parameter to T.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace BrataLio.Merge.Client.Internal
{
    internal class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            // The execute delegate is required; a null canExecute means the command can always
            // run.
            if (execute == null) throw new ArgumentNullException("execute");
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// CanExecuteChanged is raised only when this method is called. Copying the handler to a
        /// local first means an unsubscribe between the null check and the call cannot leave a null
        /// to invoke.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if(handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // The cast throws on a parameter of another type, and on null when T is a value type.
            return _canExecute == null ? true : _canExecute((T) parameter);
        }
        public void Execute(object parameter)
        {
            _execute((T) parameter);
        }
    }
}
