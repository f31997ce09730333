using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Text;

namespace ZalviRel.Printing
{
    /// <summary>
    /// Queries guaranteed printers.
    /// </summary>
    public class PrinterQuerist : IPrinterQuerist
    {
        /// <summary>
        /// Lists local queues and connected network queues, keeping only their names.
        /// </summary>
        public IEnumerable<QueriedPrinterInfo> Query()
        {
            var converter = new PrintQueueConverter();
            var server = new LocalPrintServer();
            // ToList fetches the queues now. Select is lazy, so the conversion runs when the
            // result is enumerated.
            var printQues = server
                .GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections }).ToList()
                .Select(e => converter.Convert(e));

            return printQues;
        }
    }

    /// <summary>
    /// Converts available systems types to a form required by the application
    /// </summary>
    public class PrintQueueConverter
    {
        public QueriedPrinterInfo Convert(PrintQueue queue)
        {
            var printerInfo = new QueriedPrinterInfo(queue.Name);

            return printerInfo;
        }
    }

    /// <summary>
    /// Carries only the queue name, which is also used to match saved settings.
    /// </summary>
    public class QueriedPrinterInfo
    {
        public string Name { get; }

        /// <summary>
        /// Constructor taking the required parameters
        /// </summary>
        public QueriedPrinterInfo(string name_)
        {
            this.Name = name_;
        }
    }
}
