using System;

namespace driver_config_common.src.MVVM
{
    public interface IFileSelector
    {
        string PickFileOpen();
        string PickFileSave(string initialDirectory, string filter, string title, string fileName);
    }

    /// <summary>
    /// Runs an action on the UI thread and returns when it has run.
    /// </summary>
    public interface IDispatcher
    {
        void Dispatch(Action action);
    }
}
