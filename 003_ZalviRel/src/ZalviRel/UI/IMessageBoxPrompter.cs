using ZalviRel.UI;
using NLog;
using ElvotraUtils;

namespace ZalviRel.UI
{
    internal interface IMessageBoxPrompter
    {
        void ShowMessageBox(string message, bool error);
    }
}
