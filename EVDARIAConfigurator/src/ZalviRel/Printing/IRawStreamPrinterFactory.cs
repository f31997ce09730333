/*
 * Returns an IRawStreamPrinter for the printer named by the caller.
 */
using RawPrint;

namespace ZalviRel.Printing
{
    internal interface IRawStreamPrinterFactory
    {
        IRawStreamPrinter ProducePrinter(string printerName);
    }
}
