/*
 * Immutable pair of user free-text lines that DriverLabelCreator copies into every Label.
 */
namespace ZalviRel.Printing
{
    public class LabelSettings
    {
        public LabelSettings(string ft1, string ft2)
        {
            FreeText1 = ft1;
            FreeText2 = ft2;
        }

        public string FreeText1 { get; }
        public string FreeText2 { get; }
    }
}
