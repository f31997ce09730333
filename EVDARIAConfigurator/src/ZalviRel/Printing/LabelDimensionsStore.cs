/*
 * Supplies the shared fixed list of selectable label sizes: a single 30 by 15 mm entry.
 */
using System.Collections.Generic;

namespace ZalviRel.Printing
{
    internal class LabelDimensionsStore
    {
        static List<LabelDimensions> dimensions = new List<LabelDimensions>()
        {
            new LabelDimensions(30, 15),
        };
        public static List<LabelDimensions> Dimensions => dimensions;
    }
}
