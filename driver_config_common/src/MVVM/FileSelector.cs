/*
 * Wraps the Win32 open and save file dialogs: each method shows a modal dialog and returns the
 * chosen path, or null when nothing is chosen.
 */
using Microsoft.Win32;

namespace driver_config_common.src.MVVM
{
    public class FileSelector : IFileSelector
    {
        public string PickFileOpen()
        {
            var fileDialog = new OpenFileDialog();
            // ShowDialog returns bool?. Here only an explicit false gives null, whereas
            // PickFileSave returns null for anything but true.
            if (fileDialog.ShowDialog() == false)
            {
                return null;
            }

            return fileDialog.FileName;
        }

        public string PickFileSave(string initialDirectory, string filter, string title, string fileName)
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = initialDirectory;
            saveFileDialog.Filter = filter;
            saveFileDialog.Title = title;
            // RestoreDirectory puts the process's current directory back after the dialog closes.
            saveFileDialog.RestoreDirectory = true;

            saveFileDialog.FileName = fileName;

            if (saveFileDialog.ShowDialog() == true)
            {
                return saveFileDialog.FileName;
            }

            return null;
        }
    }
}
