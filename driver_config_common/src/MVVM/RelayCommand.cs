/*
 * Wraps an action and an optional predicate as a WPF ICommand. The predicate gates CanExecute, and
 * WPF's CommandManager decides when bound controls ask again.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace driver_config_common.MVVM
{
    public class RelayCommand : ICommand
    {
        private readonly Action<Object> _execute;
        private readonly Predicate<Object> _canExecute;

        public RelayCommand(Action<Object> execute)
            : this(execute, null)
        {

        }

        public RelayCommand(Action<Object> execute, Predicate<Object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public Boolean CanExecute(Object parameter)
        {
            // With no predicate the command is always executable.
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are forwarded to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute on its own triggers; this class never raises the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(Object parameter)
        {
            _execute(parameter);
        }
    }
}
