/*
 * Commands for WPF bindings whose CanExecuteChanged subscriptions go straight to
 * CommandManager.RequerySuggested. WPF therefore asks CanExecute again on its own requery
 * triggers, such as focus or input changes, and whenever RaiseCanExecuteChanged is called. The
 * non-generic subclass wraps parameterless delegates and ignores the binding parameter.
 */
using System;
using System.Windows.Input;

namespace EVVOTIA.V5.Shared.UI.BaseVM.Command
{
    /// <summary>
    /// A command whose availability WPF asks again on each requery (CommandManager.RequerySuggested).
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // The command keeps no handler list of its own; subscribing and unsubscribing only
            // pass the handler on to CommandManager.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate means always available. The parameter is cast to T as in Execute,
            // so a mismatched type throws.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }

    /// <summary>
    /// A command without a parameter.
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
            : base(p => execute(), canExecute == null ? (Predicate<object>)null : p => canExecute())
        {
        }

        /// <summary>
        /// Asks WPF to query every command's availability again.
        /// </summary>
        public static void RaiseCanExecuteChanged()
        {
            // This raises the requery for every command bound through RequerySuggested, not just
            // for one instance.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
