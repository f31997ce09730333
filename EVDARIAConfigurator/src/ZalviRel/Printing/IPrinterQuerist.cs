using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace ZalviRel.Printing
{
    public interface IPrinterQuerist
    {
        /// <summary>
        /// Query available printers
        /// </summary>
        /// <returns>Enumerable of printers</returns>
        IEnumerable<QueriedPrinterInfo> Query();
    }
}
