namespace ZalviRel.Printing
{
    /// <summary>
    /// Immutable. Changing the enabled state goes through WithPrintEnabledTo, which returns a new
    /// instance.
    /// </summary>
    public class PrinterSettings
    {
        // ** Constructor

        public PrinterSettings(string printer_name, LabelDimensions dims, bool printing_enabled)
        {
            this.PrinterName = printer_name;
            this.LabelDims = dims;
            this.PrintingEnabled = printing_enabled;
        }

        // ** Public accessors

        public string PrinterName { get; }
        public LabelDimensions LabelDims { get; }
        public bool PrintingEnabled { get; }

        // ** Other public methods

        /// <summary>
        /// Create a new instance of the printer settings which has the printing enabled state changed to given parameter
        /// </summary>
        public PrinterSettings WithPrintEnabledTo(bool enable_printing)
        {
            // Keeps the name and dimensions; only the enabled flag differs.
            return new PrinterSettings(this.PrinterName, this.LabelDims, enable_printing);
        }
    }
}
