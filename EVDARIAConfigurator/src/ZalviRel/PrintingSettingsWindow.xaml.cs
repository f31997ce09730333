/*
 * Provides the modal printing-settings dialog and the factory that creates it. WindowFactory
 * attaches a PrintingSettingsViewModel as DataContext and, when a parent window is set, makes that
 * window the owner. Callers then use ShowDialog through IPrintingSettingsWindow and read the view
 * model from DataContext when it returns true.
 */
using ZalviRel.Printing;
using ZalviRel.ViewModels;
using System;
using System.Collections.Generic;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ZalviRel
{
    /// <summary>
    /// Interaction logic for PrintingSettingsWindow.xaml
    /// </summary>
    public partial class PrintingSettingsWindow : Window, IPrintingSettingsWindow
    {
        public PrintingSettingsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false.
        /// </summary>
        private void button_CancelClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// DataContext must implement IPrintingSettingsViewModel or the cast throws. On failed
        /// validation the dialog stays open with DialogResult unset.
        /// </summary>
        private void button_OKClick(object sender, RoutedEventArgs e)
        {
            //Input verification
            if (!((IPrintingSettingsViewModel)DataContext).LabelSizeValid())
            {
                MessageBox.Show("Please check the label width and height values", "Value error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            DialogResult = true;
            this.Close();
        }

        bool? IPrintingSettingsWindow.ShowDialog()
        {
            return this.ShowDialog();
        }

        object IPrintingSettingsWindow.DataContext
        {
            get { return this.DataContext; }
        }
    }

    internal class WindowFactory : IWindowFactory
    {
        public Window ParentWindow { get; set; }

        /// <summary>
        /// The view model constructor calls getPrinters, so the printer list is read while the
        /// window is being built.
        /// </summary>
        public IPrintingSettingsWindow ProducePrinterSettingsWindow(List<LabelDimensions> labelSizes, PrintingSettingsWindowResult printingSettings, Func<IEnumerable<QueriedPrinterInfo>> getPrinters, Action<PrintingSettingsWindowResult> testPrint)
        {
            var box = new PrintingSettingsWindow()
            {
                DataContext = new PrintingSettingsViewModel(labelSizes, printingSettings, getPrinters, testPrint),
            };
            if (ParentWindow != null)
            {
                box.Owner = ParentWindow;
            }

            return box;
        }
    }
}
