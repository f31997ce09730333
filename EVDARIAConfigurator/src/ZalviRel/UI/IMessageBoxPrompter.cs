/*
 * Declares one call that shows a message, flagged as an error or not.
 */
using ZalviRel.UI;
using NLog;

namespace ZalviRel.UI
{
    internal interface IMessageBoxPrompter
    {
        void ShowMessageBox(string message, bool error);
    }
}
