/*
 * Renders a Label as a ZPL label program in a UTF-8 memory stream by filling placeholder tokens in
 * one of three fixed templates. The template is chosen from the text of the label's Current. With
 * no slash, that text goes into the single-value layout. Two slash-separated values become a
 * Ch1/Ch2 line, four fill a two-switch table, and any other count fills the eight-value
 * three-switch table. Date and both free texts are filled the same way in every layout.
 */
using System;
using System.IO;
using System.Text;

namespace ZalviRel.Printing
{
	public class ZPLGenerator
	{

		/// <summary>
		/// Each template is framed by ^XA and ^XZ; a field is an ^FO origin plus ^FD text ended by
		/// ^FS, and tokens such as _DATESTRING_ are replaced in GenerateZPL.
		/// </summary>
		private readonly string singleCurrentValueTemplate = "^XA\n\n^CF0,20\n^FO10,25^FD_CURRENTSTRING_^FS\n^FO10,50^FD_DATESTRING_^FS\n^FO10,75^FD_FREETEXT1_^FS\n^FO10,100^FD_FREETEXT2_^FS\n\n^XZ";

		/// <summary>
		/// The Replace converts the verbatim literal's CRLF line endings to LF, so it matches the
		/// escaped single-value template however the source file is saved.
		/// </summary>
		private readonly string dualDipSwitchCurrentValueTemplate = @"^XA

^CF0,18
^FO15,30^FD_DATESTRING_^FS
^FO15,55^FD_FREETEXT1_^FS
^FO15,80^FD_FREETEXT2_^FS

^CF0,14
^FO120,25^FB25,1,0,C^FDSw1\&^FS
^FO145,25^FB25,1,0,C^FDSw2\&^FS
^FO175,25^FB40,1,0,C^FDI (mA)\&^FS

^FO125,42^GB83,1,1^FS

^FO120,50^FB25,1,0,C^FD0\&^FS
^FO145,50^FB25,1,0,C^FD0\&^FS
^FO175,50^FB40,1,0,C^FD_DIP0_\&^FS

^FO120,65^FB25,1,0,C^FD1\&^FS
^FO145,65^FB25,1,0,C^FD0\&^FS
^FO175,65^FB40,1,0,C^FD_DIP1_\&^FS

^FO120,80^FB25,1,0,C^FD0\&^FS
^FO145,80^FB25,1,0,C^FD1\&^FS
^FO175,80^FB40,1,0,C^FD_DIP2_\&^FS

^FO120,95^FB25,1,0,C^FD1\&^FS
^FO145,95^FB25,1,0,C^FD1\&^FS
^FO175,95^FB40,1,0,C^FD_DIP3_\&^FS

^XZ".Replace("\r\n", "\n");

		private readonly string tripleDipSwitchCurrentValueTemplate = @"^XA

^CF0,14
^FO15,30^FD_DATESTRING_^FS
^FO15,55^FD_FREETEXT1_^FS
^FO15,80^FD_FREETEXT2_^FS

^FO95,42^GB120,1,1^FS

^CF0,14

^FO90,25^FB25,1,0,C^FDSw\&^FS
^FO115,25^FB40,1,0,C^FDI (mA)\&^FS

^FO90,50^FB25,1,0,C^FD000\&^FS
^FO115,50^FB40,1,0,C^FD_DIP0_\&^FS

^FO90,65^FB25,1,0,C^FD100\&^FS
^FO115,65^FB40,1,0,C^FD_DIP1_\&^FS

^FO90,80^FB25,1,0,C^FD010\&^FS
^FO115,80^FB40,1,0,C^FD_DIP2_\&^FS

^FO90,95^FB25,1,0,C^FD110\&^FS
^FO115,95^FB40,1,0,C^FD_DIP3_\&^FS

^FO160,25^FB25,1,0,C^FDSw\&^FS
^FO185,25^FB40,1,0,C^FDI (mA)\&^FS

^FO160,50^FB25,1,0,C^FD001\&^FS
^FO185,50^FB40,1,0,C^FD_DIP4_\&^FS

^FO160,65^FB25,1,0,C^FD101\&^FS
^FO185,65^FB40,1,0,C^FD_DIP5_\&^FS

^FO160,80^FB25,1,0,C^FD011\&^FS
^FO185,80^FB40,1,0,C^FD_DIP6_\&^FS

^FO160,95^FB25,1,0,C^FD111\&^FS
^FO185,95^FB40,1,0,C^FD_DIP7_\&^FS

^XZ".Replace("\r\n", "\n");


		public Stream GenerateZPL(Label label)
		{
			string template_str;

			// Current is used only through ToString, so a slash in its text form is what selects a
			// table layout.
			if (label.Current != null && label.Current.ToString().Contains("/"))
			{
				string[] curValuesStr = label.Current.ToString().Split('/');
				if (curValuesStr.Length == 2)
				{
					// Single channel (Ch1 & Ch2)
					string templateCurr = "Ch1: " + curValuesStr[0] + ", Ch2: " + curValuesStr[1] + " [mA]";
					// For Current text "350/500" the first line reads "Ch1: 350, Ch2: 500 [mA]".
					template_str = singleCurrentValueTemplate
						.Replace("_CURRENTSTRING_", templateCurr)
						.Replace("_DATESTRING_", label.Date)
						.Replace("_FREETEXT1_", label.FreeText1)
						.Replace("_FREETEXT2_", label.FreeText2);
				}
				else if (curValuesStr.Length == 4)
				{
					// Double dip-switch (Sw1 & Sw2)
					template_str = dualDipSwitchCurrentValueTemplate
						.Replace("_DIP0_", curValuesStr[0])
						.Replace("_DIP1_", curValuesStr[1])
						.Replace("_DIP2_", curValuesStr[2])
						.Replace("_DIP3_", curValuesStr[3])
						.Replace("_DATESTRING_", label.Date)
						.Replace("_FREETEXT1_", label.FreeText1)
						.Replace("_FREETEXT2_", label.FreeText2);
				}
				else
				{
					// Triple dip-switch (Sw)
					template_str = tripleDipSwitchCurrentValueTemplate
						.Replace("_DIP0_", curValuesStr[0])
						.Replace("_DIP1_", curValuesStr[1])
						.Replace("_DIP2_", curValuesStr[2])
						.Replace("_DIP3_", curValuesStr[3])
						.Replace("_DIP4_", curValuesStr[4])
						.Replace("_DIP5_", curValuesStr[5])
						.Replace("_DIP6_", curValuesStr[6])
						.Replace("_DIP7_", curValuesStr[7])
						.Replace("_DATESTRING_", label.Date)
						.Replace("_FREETEXT1_", label.FreeText1)
						.Replace("_FREETEXT2_", label.FreeText2);
				}
			}
			else
			{
				// Without a current value, the single-value layout shows "-" on the current line.
				string currentText = "-";
				if (label.Current != null)
				{
					currentText = label.Current.ToString();
				}

				template_str = singleCurrentValueTemplate
					.Replace("_CURRENTSTRING_", currentText)
					.Replace("_DATESTRING_", label.Date)
					.Replace("_FREETEXT1_", label.FreeText1)
					.Replace("_FREETEXT2_", label.FreeText2);
			}


			// A MemoryStream built from a byte array starts at position zero, so the caller can
			// read the ZPL text from the beginning.
			return new MemoryStream(Encoding.UTF8.GetBytes(template_str ?? ""));
		}

	}
}
