using driver_config_common.src.MVVM;
using System;
using System.Windows;

namespace NPP
{
    /// <summary>
    /// Runs actions on the application's UI thread and waits for them, so callers can read what
    /// the action produced as soon as Dispatch returns.
    /// </summary>
    public class ApplicationDispatcher : IDispatcher
    {
        private readonly Application application;

        public ApplicationDispatcher(Application application)
        {
            this.application = application;
        }

        public void Dispatch(Action action)
        {
            application.Dispatcher.Invoke(action);
        }
    }
}
