/*
 * Creates the printer-settings window from the available label sizes and the current settings. It
 * also takes a callback that lists printers and a test-print callback that receives
 * PrintingSettingsWindowResult.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZalviRel.Printing;
using ZalviRel.ViewModels;
using ZalviRel;

namespace ZalviRel
{
    public interface IWindowFactory
    {
        IPrintingSettingsWindow ProducePrinterSettingsWindow(
            List<LabelDimensions> labelSizes,
            PrintingSettingsWindowResult printingSettings,
            Func<IEnumerable<QueriedPrinterInfo>> getPrinters, Action<PrintingSettingsWindowResult> testPrint
            );
    }
}
