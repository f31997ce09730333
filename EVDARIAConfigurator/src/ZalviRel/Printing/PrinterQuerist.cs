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
            using (var server = new LocalPrintServer())
            {
                // Both lists are made now, so the queues and the server can be released here.
                var queues = server
                    .GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections }).ToList();
                var printers = queues.Select(e => converter.Convert(e)).ToList();
                queues.ForEach(queue => queue.Dispose());

                return printers;
            }
        }
    }

    /// <summary>
    /// Converts available systems types to a form required by the application
    /// </summary>
    public class PrintQueueConverter
    {
        public QueriedPrinterInfo Convert(PrintQueue queue)
        {
            return new QueriedPrinterInfo(queue.Name);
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
