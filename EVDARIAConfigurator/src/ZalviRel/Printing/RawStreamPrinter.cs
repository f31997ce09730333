/*
 * Sends a raw byte stream to one named printer through the RawPrint library, and turns a
 * Win32Exception from that call into a logged false result.
 */
using NLog;
using RawPrint;
using System.ComponentModel;
using System.IO;

namespace ZalviRel.Printing
{
	internal class RawStreamPrinter : IRawStreamPrinter
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		private readonly IPrinter printer;
		private readonly string printerName;

		public RawStreamPrinter(IPrinter printer, string printerName)
		{
			this.printer = printer;
			this.printerName = printerName;
		}

		public bool PrintRawStream(Stream stream, string documentName)
		{
			try
			{
				// Only Win32Exception is caught; other exceptions propagate to the caller.
				printer.PrintRawStream(printerName, stream, documentName, false);
			}
			catch (Win32Exception)
			{
				logger.Error("Raw print failed with printer name " + printerName);
				return false;
			}

			return true;
		}
	}
}
