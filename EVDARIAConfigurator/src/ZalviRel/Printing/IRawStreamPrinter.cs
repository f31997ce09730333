using System.IO;
using RawPrint;

namespace ZalviRel.Printing
{
    /// <summary>
    /// Интерфейс для RAW-печати.
    /// RAW-Printing interface.
    /// </summary>
    internal interface IRawStreamPrinter
    {
        /// <summary>Печатает RAW-поток</summary>
        /// <param name="stream">Поток, предположительно содержащий данные для этикеток</param>
        /// <param name="documentName">Название документа</param>
        /// <returns>
        ///   <c>true</c> когда печать успешна,<c>false</c> -- если нет.
        /// </returns>
        /// Prints RAW-stream
        bool PrintRawStream(Stream stream, string documentName);
    }
}
