/*
 * Exposes a command, supplied by the caller, for opening the top-right menu.
 */
using System.Windows.Input;

namespace common_wpf.ViewModels
{
    public class TopBarViewModel
    {
        public TopBarViewModel(ICommand open_top_right_menu)
        {
            TopRightMenuOpen = open_top_right_menu;
        }

        public ICommand TopRightMenuOpen { get; }
    }
}
