using System;
using System.Linq;

namespace ZalviRel.Printing
{
    /// <summary> Represents a label size settings </summary>
    public class LabelDimensions
    {
        // ** Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="w">Width in millimeters</param>
        /// <param name="h">Height in millimeters</param>
        public LabelDimensions(UInt32 w, UInt32 h)
        {
            LabelWidthValue = w;
            LabelHeightValue = h;
        }

        // ** Public accessors

        public UInt32 LabelHeightValue { get; }
        public UInt32 LabelWidthValue { get; }

        /// <summary>
        /// Create a human-readable string out of this instance
        /// </summary>
        public override string ToString()
        {
             // E.g. width 30 and height 15 give "30 mm x 15 mm". Width comes first, and FromString
             // relies on this exact text.
             return string.Format("{0} mm x {1} mm", this.LabelWidthValue, this.LabelHeightValue);
        }
        /// <summary>
        /// Store this instance from the string
        /// </summary>
        public static LabelDimensions FromString(string label_dim_string)
        {
            // Inverse of ToString: "30 mm x 15 mm" splits into "30" and "15 mm", then the suffix
            // is removed. A wrong separator throws ArgumentException, non-numeric text throws
            // FormatException, and negative values throw OverflowException.
            var parts = label_dim_string.Split(new string[] { " mm x " }, StringSplitOptions.None);
            if ( parts.Length != 2)
            {
                throw new ArgumentException("String was not in the correct format");
            }
            var widthPart = parts[0];
            var heightPart = parts[1].Replace(" mm", "");

            return new LabelDimensions(Convert.ToUInt32(widthPart), Convert.ToUInt32(heightPart));
        }
    }
}
