/*
 * Commands for WPF bindings that wrap an action and an optional predicate. Unlike RelayCommand,
 * these announce a change of availability only when their owner calls RaiseCanExecuteChanged. The
 * non-generic subclass fixes the parameter type to object.
 */
using System;
using System.Windows.Input;

namespace EVVOTIA.V5.Shared.UI.BaseVM.Command
{
    /// <summary>
    /// A command that runs an action on its parameter, when its predicate (if any) allows it.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        public DelegateCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always available. The parameter is cast to T, so
            // a parameter of another type throws InvalidCastException, and null throws when T is a
            // non-nullable value type.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }

        /// <summary>
        /// Tells the bound controls to ask CanExecute again.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // The handler is copied first, so a subscriber removed between the check and the call
            // cannot leave a null delegate to invoke.
            var handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action<object> execute)
            : base(execute)
        {
        }

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
            : base(execute, canExecute)
        {
        }
    }
}
