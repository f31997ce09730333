/*
 * ICommand that runs its action on a BackgroundWorker thread and reports busy state through an
 * optional callback. Execute signals busy and then starts the worker, DoWork invokes the action,
 * and RunWorkerCompleted clears busy and rethrows any failure. CanExecute defers to an optional
 * predicate, and CanExecuteChanged is tied to WPF's CommandManager requery event.
 */
using System;
using System.Windows.Input;

namespace driver_config_common.src.MVVM
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _action;
        private readonly Action<bool> _signal_busy;
        private readonly Predicate<object> _canExecute;
        
        public DelegateCommand(Action action, Action<bool> signal_busy)
            : this(action, null, signal_busy)
        {
        }

        public DelegateCommand(Action action, Predicate<object> canExecute, Action<bool> signal_busy)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            _action = action;
            _canExecute = canExecute;
            _signal_busy = signal_busy;
        }

        public void Execute(object parameter)
        {
            // Each call creates a fresh worker, so overlapping executions run concurrently. The
            // command parameter is never passed to the action.
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();

            if (_signal_busy != null)
                _signal_busy(true);

            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(DoWork);
            worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(RunWorkerCompleted);
            worker.RunWorkerAsync();
        }

        public void DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            _action.Invoke();
        }

        /// <summary>
        /// BackgroundWorker raises this even when the action throws; busy is cleared first, then
        /// the exception in e.Error is rethrown on the thread that started the command.
        /// </summary>
        public void RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (_signal_busy != null)
                _signal_busy(false);
            if (e.Error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.Error).Throw();
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no predicate supplied, the command is always executable.
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are attached to RequerySuggested, so CanExecute is re-queried whenever
            // WPF's command manager suggests it, never on a signal from this class.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
