/*
 * Backs the printing-settings dialog. It turns the label sizes and the printers reported by
 * getPrinters into display strings, preselects entries from earlier settings, and builds a
 * PrintingSettingsWindowResult from the current selections. The view binds to the list, selection
 * and free-text properties, and GetPrinterSettingsResult and the test-print command read them
 * back.
 */
using ZalviRel.Printing;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace ZalviRel.ViewModels
{
    internal class PrintingSettingsViewModel : IPrintingSettingsViewModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary> Names of available printers </summary>
        public List<string> Printers { get; private set; }
        /// <summary> Selected printer string </summary>
        public string SelectedPrinter
        {
            get
            {
                return selectedPrinter_;
            }
            set
            {
                // string.Equals treats two nulls as equal, so assigning null again is also
                // skipped.
                if (string.Equals(selectedPrinter_, value)) { return; }
                selectedPrinter_ = value;
            }
        }
        /// <summary> Index selected printer </summary>
        public int SelectedPrinterIndex
        {
            get
            {
                return selectedPrinterIndex_;
            }
            set
            {
                if (selectedPrinterIndex_ == value) { return; }
                selectedPrinterIndex_ = value;
            }
        }

        /// <summary> Stringified label sizes for display in window </summary>
        public List<string> LabelSizes { get; private set; }
        /// <summary> Selected label size string </summary>
        public string SelectedLabelSize
        {
            get
            {
                return selectedLabelSize_;
            }
            set
            {
                if (string.Equals(selectedLabelSize_, value)) { return; }
                selectedLabelSize_ = value;
            }
        }
        /// <summary> Selected label size index. Zero is the first option. </summary>
        public int SelectedLabelSizeIndex
        {
            get
            {
                return selectedLabelSizeIndex_;
            }
            set
            {
                if (selectedLabelSizeIndex_ == value) { return; }
                selectedLabelSizeIndex_ = value;
            }
        }

        /// <summary> Free text 1 </summary>
        public string FreeTextBox1Value
        {
            get
            {
                return freeTextBox1Value_;
            }
            set
            {
                if (string.Equals(freeTextBox1Value_, value)) { return; }
                freeTextBox1Value_ = value;
            }
        }

        /// <summary> Free text 2 </summary>
        public string FreeTextBox2Value
        {
            get
            {
                return freeTextBox2Value_;
            }
            set
            {
                if (string.Equals(freeTextBox2Value_, value)) { return; }
                freeTextBox2Value_ = value;
            }
        }

        // ** Other operations

        /// <summary> Is the printer selected </summary>
        public bool PrinterSelected { get { return SelectedPrinterIndex != -1; } }


        // ** Constructor

        public PrintingSettingsViewModel(
            List<LabelDimensions> labelSizes,
            PrintingSettingsWindowResult currentPrintingSettings,
            Func<IEnumerable<QueriedPrinterInfo>> getPrinters,
            Action<PrintingSettingsWindowResult> testPrint)
        {
            // Label sizes are kept only in their ToString form, such as "30 mm x 15 mm", which is
            // also the form LabelDimensions.FromString parses back.
            LabelSizes = labelSizes.Select(e => e.ToString()).ToList();
            getPrinters_ = getPrinters;
            testPrint_ = testPrint;

            IEnumerable<QueriedPrinterInfo> printers = getPrinters_();
            Printers = printers.Select(e => e.Name).ToList();

            // Update from previous set currentPrintingSettings
            if (currentPrintingSettings != null)
            {
                // Saved choices are restored only if still offered. FindIndex picks the first
                // equal name: with printers A and B and a saved B, the index is 1. A printer no
                // longer listed leaves the index at -1.
                if (Printers.Contains(currentPrintingSettings.SelectedPrinterName))
                {
                    SelectedPrinterIndex = Printers.FindIndex(e => e == currentPrintingSettings.SelectedPrinterName);
                }
                // Saved dimensions are matched by their string form, so equal width and height
                // match even across different objects. Otherwise the index stays 0.
                if (LabelSizes.Contains(currentPrintingSettings.LabelDim.ToString()))
                {
                    SelectedLabelSizeIndex = LabelSizes.FindIndex(e => e == currentPrintingSettings.LabelDim.ToString());
                }
                // Free texts are copied even when the printer or size was not found. With no
                // earlier settings they stay null.
                this.FreeTextBox1Value = currentPrintingSettings.LabelSettings.FreeText1;
                this.FreeTextBox2Value = currentPrintingSettings.LabelSettings.FreeText2;
            }
        }


        /// Get the printer settings result struct summarizing this view model
        public PrintingSettingsWindowResult GetPrinterSettingsResult()
        {
            // Relies on SelectedLabelSize holding one of the LabelSizes strings. FromString splits
            // on " mm x ", so "30 mm x 15 mm" yields 30 by 15, and other text throws.
            var labelDims = LabelDimensions.FromString(SelectedLabelSize);
            return new PrintingSettingsWindowResult(
                SelectedPrinter,
                labelDims,
                new LabelSettings(FreeTextBox1Value, FreeTextBox2Value));
        }

        /// <summary>
        /// Verify the label size values.
        /// Currently always okay, i.e., there can only be valid combination of numbers and characters.
        /// </summary>
        public bool LabelSizeValid()
        {
            return true;
        }

        public ICommand TestPrintCommand
        {
            get
            {
                // A new command is built on each read. Its second delegate ties availability to
                // PrinterSelected, so test printing waits until an index other than -1 is chosen.
                // Each run builds a fresh result from the current selections.
                return new driver_config_common.MVVM.RelayCommand(
                    _ => { testPrint_(GetPrinterSettingsResult()); },
                    _ => PrinterSelected);
            }
        }

        // ** Private area 

        [DoNotNotify]
        private Func<IEnumerable<QueriedPrinterInfo>> getPrinters_;
        [DoNotNotify]
        private Action<PrintingSettingsWindowResult> testPrint_;

        // Select none automatically on startup
        private int selectedPrinterIndex_ = -1;
        /// <summary>
        /// GetPrinterSettingsResult reads this name, while PrinterSelected and the restore step use
        /// the index.
        /// </summary>
        private string selectedPrinter_;
        private string selectedLabelSize_;
        /// <summary>
        /// Defaults to 0, the first label size, when nothing was restored.
        /// </summary>
        private int selectedLabelSizeIndex_;
        private string freeTextBox1Value_;
        private string freeTextBox2Value_;
    }

}
