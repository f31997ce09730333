/*
 * A user control whose code only loads its XAML layout in the constructor.
 */
using common_wpf.ViewModels;
using System.Windows.Controls;

namespace common_wpf.Views
{
    /// <summary>
    /// TopBar.xaml の相互作用ロジック
    /// </summary>
    public partial class TopBar : UserControl
    {
        public TopBar()
        {
            InitializeComponent();
        }
    }
}
