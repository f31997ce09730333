using System.IO;
using RawPrint;

namespace ZalviRel.Printing
{
    /// <summary>
    /// Интерфейс для РОУ-принтерисации.
    /// ROW-Printing interface.
    /// </summary>
    internal interface IRawStreamPrinter
    {
        /// <summary>Печатает ROW-поток</summary>
        /// <param name="stream">Поток, предположительно содержащий данные для этикеток</param>
        /// <param name="documentName">Название документа</param>
        /// <returns>
        ///   <c>true</c> когда печать успешна,<c>false</c> -- если нет.
        /// </returns>
        /// Prints ROW-stream
        bool PrintRawStream(Stream stream, string documentName);
    }
}
