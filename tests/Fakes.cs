using driver_config_common.src.MVVM;
using System;
using System.Collections.Generic;
using ZalviRel;
using ZalviRel.UI;

namespace Tests
{
    /// <summary>
    /// Runs dispatched actions at once, one at a time; tests read the view model under the same
    /// lock while the polling thread updates it.
    /// </summary>
    internal class TestDispatcher : IDispatcher
    {
        public void Dispatch(Action action)
        {
            lock (this)
            {
                action();
            }
        }

        public T Read<T>(Func<T> read)
        {
            lock (this)
            {
                return read();
            }
        }
    }

    internal class PickedFiles : IFileSelector
    {
        public string OpenPath;
        public string SavePath;
        public string PickFileOpen() => OpenPath;
        public string PickFileSave(string initialDirectory, string filter, string title, string fileName) => SavePath;
    }

    internal class RecordedMessages : IMessageBoxPrompter
    {
        public readonly List<string> Messages = new List<string>();
        public void ShowMessageBox(string message, bool error) => Messages.Add(message);
    }

    internal class ChosenBatchSize : IBatchSizeSettingsProvider
    {
        public BatchSizeSettings Settings;
        public BatchSizeSettings PopupBatchSizeSettings() => Settings;
    }
}
