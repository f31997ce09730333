using System.Linq;

namespace ZalviRel
{
    /// <summary>
    /// Immutable once built. The three values come from the batch size popup and are only read
    /// afterwards.
    /// </summary>
    public class BatchSizeSettings
    {
        // Programming batch settings popup
        public BatchSizeSettings(uint num_drivers, bool bulk_enabled, uint parallel_size)
        {
            TotalNumberOfDrivers = num_drivers;
            BulkProgrammingEnabled = bulk_enabled;
            DriversToProgramInParallel = parallel_size;
        }

        /** Total number of drivers to attempt to program */
        public uint TotalNumberOfDrivers { get; }

        /** Bulk Programming Enabled */
        public bool BulkProgrammingEnabled { get; }

        /** Number of drivers to program in one single bulk programming event */
        public uint DriversToProgramInParallel { get; }
    }

    /// <summary>
    /// Stores the return codes from the haypter and program
    /// as defined in their handbook
    /// </summary>
    public static class PrettyReturnCodes
    {
        /// <summary>
        /// A fixed, display-ready table of return codes. Each line has two leading spaces, the
        /// code, a tab and its meaning. Codes 11 to 199 have no entry, so any code that is not
        /// listed has no explanation here.
        /// </summary>
        public static string ReturnCodeExplanation
        {
            get
            {
                return
                    "  0\tSuccess\n" +
                    "  1\tIllegal argument\n" +
                    "  2\tGiven file not found\n" +
                    "  3\tIllegal configuration file\n" +
                    "  4\tMultiple responses detected\n" +
                    "  5\tDriver did not respond when a response was expected\n" +
                    "  6\tDriver not compatible with configuration\n" +
                    "  7\tAdapter not available\n" +
                    "  8\tConfiguration verification failed\n" +
                    "  9\tUnknown error\n" +
                    "  10\tNo drivers detected using given adapter\n" +
                    "  200\tError querying update information\n" +
                    "  201\tProgram update available\n";
            }
        }
    }
}
