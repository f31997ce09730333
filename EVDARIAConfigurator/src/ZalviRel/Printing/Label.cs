using System;
using System.Linq;

namespace ZalviRel.Printing
{
    /*
     * Represents the philosophy that a label can always have the same name values for each key.
     * However, due to notability reasons, the values are given to the same keys independently.
     * Hence, there are only predefined keys from which the user is allowed to choose.
     * In the future, a key value pairing could be easily implemented in the case that 
     * the dynamic amount of values starting to appear in the labels.
     */

    /// <summary>
    /// Label object which forms all the necessary elements to form a label
    /// </summary>
    public class Label
    {
        /// <summary>
        /// Immutable. Date is already formatted text, and Current may be null when no current was
        /// found in the configuration.
        /// </summary>
        public Label(string date, ChannelLabelCurrentValue currentVal, UInt64 serial, string free_text_1, string free_text_2)
        {
            this.Date = date;
            this.Current = currentVal;
            this.SerialNumber = serial;
            this.FreeText1 = free_text_1;
            this.FreeText2 = free_text_2;
        }

        public string Date { get; }
        public ChannelLabelCurrentValue Current { get; }
        public string FreeText1 { get; }
        public string FreeText2 { get; }
        public UInt64 SerialNumber { get; }
    }
}
