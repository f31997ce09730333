/*
 * Exposes the chosen printing settings and a validity check for the label size.
 */
using ZalviRel.Printing;

namespace ZalviRel.ViewModels
{
    public interface IPrintingSettingsViewModel
    {
        PrintingSettingsWindowResult GetPrinterSettingsResult();
        bool LabelSizeValid();
    }
}
