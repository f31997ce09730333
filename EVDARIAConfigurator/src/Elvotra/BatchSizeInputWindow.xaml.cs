/*
 * A modal dialog that collects a total count and an optional bulk count as text bound to the
 * window itself. It validates them and, on success, stores them in Results and closes. The OK
 * button and the Enter key both go through AttemptOKClose. Any validation failure shows a message
 * box and leaves the window open. After the dialog closes, callers read IsSuccess and Results.
 */
using ZalviRel;
using PropertyChanged;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elvotra
{
	/// <summary>
	/// Interaction logic for BatchSizeInputWindow.xaml
	/// </summary>
	[AddINotifyPropertyChangedInterface]
	public partial class BatchSizeInputWindow : Window
	{
		/// <summary>
		/// With the default "0", pressing OK without editing fails as TotalZero.
		/// </summary>
		public string TotalDriversValue { get; set; } = "0";
		public bool BulkProgrammingRequested { get; set; }
		public string BulkProgrammingValue { get; set; } = "0";
		public int InputValue;
		/// <summary>
		/// Set only on a validated OK; if the window is closed any other way it stays false and
		/// Results stays null.
		/// </summary>
		private bool _success = false;
		public BatchSizeSettings Results { get; private set; }

		public bool IsSuccess()
		{
			return _success;
		}

		public BatchSizeInputWindow()
		{
			InitializeComponent();
			// The XAML bindings resolve against this window's own properties.
			this.DataContext = this;
		}

		private void button_OKClick(object sender, RoutedEventArgs e)
		{
			AttemptOKClose();
		}

		private void OnKeyDownHandler(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				AttemptOKClose();
			}
		}

		private void AttemptOKClose()
		{
			// Bulk text is only parsed when bulk programming is requested, so bad bulk text is
			// ignored otherwise.
			var parseValuesResult = BatchSizeValuesValid(BulkProgrammingRequested);

			string messageBoxText = null;
			if (parseValuesResult == BatchParseResult.BulkZero)
			{
				messageBoxText = "Bulk count may not be zero";
			}
			else if (parseValuesResult == BatchParseResult.NotConvertible || parseValuesResult == BatchParseResult.TotalZero)
			{
				messageBoxText = "Please enter valid numerical values";
			}
			else if (parseValuesResult == BatchParseResult.TotalNotDivisibleByBulk)
			{
				messageBoxText = "The batch size must be divisible by the bulk size";
			}
			else if (parseValuesResult == BatchParseResult.Success)
			{
				//Return Values to the calling window
				_success = true;

				//Close the dialog
				if (BulkProgrammingRequested)
				{
					// Parsing again here cannot throw, because validation just succeeded on the
					// same strings.
					Results = new BatchSizeSettings(ParseTotalDriversValue(), true, ParseBulkProgrammingValue());
				}
				else
				{
					Results = new BatchSizeSettings(ParseTotalDriversValue(), false, 0);
				}

				Close();
			}

			if (messageBoxText != null)
			{
				MessageBox.Show(messageBoxText, "Value error", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Total is checked first, then bulk; for example total "12" with bulk "4" gives Success,
		/// while "10" with "4" gives 10 % 4 = 2 and so TotalNotDivisibleByBulk.
		/// </summary>
		private BatchParseResult BatchSizeValuesValid(bool parse_bulk)
		{
			//Confirm validation of values, this stops the null/nonint exception.
			try
			{
				var total = ParseTotalDriversValue();
				if (total == 0)
				{
					return BatchParseResult.TotalZero;
				}
				if (parse_bulk)
				{
					var bulk = ParseBulkProgrammingValue();
					if (bulk == 0)
					{
						return BatchParseResult.BulkZero;
					}
					if (total % bulk != 0)
					{
						return BatchParseResult.TotalNotDivisibleByBulk;
					}
				}
			}
			catch (FormatException)
			{
				// Convert.ToUInt32 throws this for text that is not a whole number, such as "1.5".
				return BatchParseResult.NotConvertible;
			}
			catch (OverflowException)
			{
				// Thrown for negative values or values above uint.MaxValue.
				return BatchParseResult.NotConvertible;
			}

			return BatchParseResult.Success;
		}

		private uint ParseTotalDriversValue()
		{
			return Convert.ToUInt32(TotalDriversValue);
		}

		private uint ParseBulkProgrammingValue()
		{
			return Convert.ToUInt32(BulkProgrammingValue);
		}

		//Pressing keys on the dialog triggers the preview validate text.
		private void Preview_e(object sender, TextCompositionEventArgs e)
		{
			System.Text.RegularExpressions.Regex regex =
				new System.Text.RegularExpressions.Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");

			// Builds the text as it would look with the typed characters inserted at the caret;
			// setting Handled to true rejects the keystroke.
			e.Handled = !regex.IsMatch(((TextBox)sender).Text.Insert(((TextBox)sender).SelectionStart, e.Text));
		}

		private enum BatchParseResult
		{
			Success,
			NotConvertible,
			BulkZero,
			TotalNotDivisibleByBulk,
			TotalZero
		}
	}
}
