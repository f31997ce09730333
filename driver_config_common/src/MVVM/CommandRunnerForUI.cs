/*
 * ICommand that hands its action to an injected dispatcher instead of running it directly. It is
 * always executable and ignores the command parameter. It never raises CanExecuteChanged, because
 * subscriptions are discarded.
 */
using System;
using System.Windows.Input;

namespace driver_config_common.src.MVVM
{
    public class CommandRunnerForUI : ICommand
    {
        private IDispatcher dispatcher;
        private Action action;

        public CommandRunnerForUI(IDispatcher disp, Action act)
        {
            this.dispatcher = disp;
            this.action = act;
        }
        
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            dispatcher.Dispatch(action);
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }
    }
}
