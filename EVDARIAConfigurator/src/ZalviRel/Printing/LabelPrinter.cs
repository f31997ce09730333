/*
 * Prints a Label by rendering it as a ZPL stream and sending that stream raw with a description
 * naming the serial number. It returns the printer's success flag and disposes the stream
 * afterwards.
 */
using NLog;

namespace ZalviRel.Printing
{
    internal class LabelPrinter
    {
        public LabelPrinter(IRawStreamPrinter streamPrinter)
        {
            this.streamPrinter = streamPrinter;
        }

        public bool PrintLabel(Label label)
        {
            var zplGenerator = new ZPLGenerator();
            using var labelStream = zplGenerator.GenerateZPL(label);
            return streamPrinter.PrintRawStream(labelStream, $"Label for serial no {label.SerialNumber}");
        }

        private readonly IRawStreamPrinter streamPrinter;
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
