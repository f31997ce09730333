/*
 * Builds a RawStreamPrinter bound to the given printer name, each with its own new Printer.
 */
using RawPrint;

namespace ZalviRel.Printing
{
	internal class RawStreamPrinterFactory : IRawStreamPrinterFactory
	{
		public IRawStreamPrinter ProducePrinter(string printerName)
		{
			return new RawStreamPrinter(new Printer(), printerName);
		}
	}
}
