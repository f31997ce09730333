// Stand-in for the RawPrint library, which sends raw printer data (here ZPL) to a Windows print
// queue. A printer is a device, so this stand-in writes each job to a file instead:
// <temporary folder>/RawPrint/<printer name>/<document name>.prn
using System.IO;

namespace RawPrint
{
    public interface IPrinter
    {
        void PrintRawStream(string printerName, Stream stream, string documentName, bool paused);
    }

    public class Printer : IPrinter
    {
        public static string OutputFolder(string printerName)
        {
            return Path.Combine(Path.GetTempPath(), "RawPrint", printerName);
        }

        public void PrintRawStream(string printerName, Stream stream, string documentName, bool paused)
        {
            string folder = OutputFolder(printerName);
            Directory.CreateDirectory(folder);
            using (var file = File.Create(Path.Combine(folder, documentName + ".prn")))
            {
                stream.CopyTo(file);
            }
        }
    }
}
