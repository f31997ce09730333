using Newtonsoft.Json;

namespace ZalviRel.Printing
{
	/// <summary>
	/// History of printed labels
	/// </summary>
	public class PrintHistory
	{
		/// <summary>
		/// Label instance that was printed last time
		/// </summary>
		private Label last_label;

		/// <summary>
		/// Add label to print history
		/// </summary>
		/// <param name="label"> label to add </param>
		public void AddLabel(Label label)
		{
			// Only the most recent label is kept; each call replaces the previous one, and null is
			// stored as given.
			last_label = label;
		}

		/// <summary>
		/// Get last printed label
		/// </summary>
		/// <returns> Last printed label </returns>
		public Label GetLastLabel()
		{
			// Returns null until AddLabel has been called.
			return last_label;
		}
	}
}
