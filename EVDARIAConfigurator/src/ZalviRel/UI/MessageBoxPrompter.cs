/*
 * Shows an OK-only message box captioned with the application name, with an error or information
 * icon, by dispatching the call. Nothing is returned to the caller.
 */
using driver_config_common.src.MVVM;
using System.Windows;

namespace ZalviRel.UI
{
    internal class MessageBoxPrompter : IMessageBoxPrompter
    {
        public MessageBoxPrompter(IDispatcher dispatcher, string appName)
        {
            this.dispatcher = dispatcher;
            this.appName = appName;
        }

        public void ShowMessageBox(string message, bool error)
        {
            var img = error ? MessageBoxImage.Error : MessageBoxImage.Information;
            dispatcher.Dispatch(() =>
                MessageBox.Show(message, appName, MessageBoxButton.OK, img)
            );
        }

        private readonly IDispatcher dispatcher;
        private readonly string appName;
    }
}
