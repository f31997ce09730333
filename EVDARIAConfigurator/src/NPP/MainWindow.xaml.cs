using PropertyChanged;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace NPP
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps the message box pinned to the bottom while the user is at the end. Scrolling up
        /// stops auto-scroll until they return. The flag lives in Tag, with null meaning enabled.
        /// </summary>
        private void scrollviewer_Messages_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer s = sender as ScrollViewer;

            bool shouldAutoScroll = true;
            if (s.Tag != null)
            {
                shouldAutoScroll = (bool)s.Tag;
            }

            // Only have to do things manually if there was vertical change - otherwise 
            // WPF will take care of things on its own
            if (e.ExtentHeightChange == 0.0)
            {
                // A user scroll without content growth re-enables auto-scroll only at the bottom.
                shouldAutoScroll = (s.ScrollableHeight == s.VerticalOffset);
            }
            else if (shouldAutoScroll)
            {
                s.ScrollToEnd();
            }

            s.Tag = shouldAutoScroll;
        }

        //We need to shutdown entire application when
        //dialog is closed.
        protected void MainWindow_Closed(Object sender, EventArgs args)
        {
            Application.Current.Shutdown();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // DataContext must implement IMainVMToView by now, or this cast throws.
            var vm = (IMainVMToView)DataContext;
            vm.WindowRenderingComplete();
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
        }
    }
}
