/*
 * Immutable holder for what the printing settings window returns: the chosen printer name, label
 * dimensions and label settings, all set once by the constructor.
 */
namespace ZalviRel.Printing
{
	public class PrintingSettingsWindowResult
	{
		public PrintingSettingsWindowResult(string printer_name, LabelDimensions dims, LabelSettings labelSettings)
		{
			SelectedPrinterName = printer_name;
			LabelDim = dims;
			LabelSettings = labelSettings;
		}

		/// <summary>
		/// Selected printer name
		/// </summary>
		public string SelectedPrinterName { get; }
		
		public LabelDimensions LabelDim { get; }

		public LabelSettings LabelSettings { get; }
	}
}
