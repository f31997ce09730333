using driver_config_common.src.Driver;
using System.Linq;
using System.Text;

namespace driver_config_common.src.DriverInterfaces.NFC.Bootstrappers
{
    /// <summary>
    /// Reads the identity that the manufacturing data of an ST tag holds: the GTIN as an EAN-13
    /// string and the serial number as a string of decimal digits, both ASCII, each ending at its
    /// first zero byte; the software version as a major and a minor byte; the product revision as
    /// an ASCII letter and the hardware revision as a byte.
    /// </summary>
    public class STBootstrapper : IST_DriverBootstrapper
    {
        public const string GtinParameter = "MANUFACTURING_GTIN";
        public const string SerialParameter = "MANUFACTURING_SERIAL_NUMBER";
        public const string SwVersionMajorParameter = "SW_VERSION_MAJOR";
        public const string SwVersionMinorParameter = "SW_VERSION_MINOR";
        public const string ProductRevisionParameter = "PRODUCT_REVISION";
        public const string HardwareRevisionParameter = "HARDWARE_REVISION";

        private readonly BootstrapParameterLoader loader;

        public STBootstrapper(BootstrapParameterLoader loader)
        {
            this.loader = loader;
        }

        public long GetGTIN()
        {
            return ReadDigits(GtinParameter);
        }

        public long GetSerial()
        {
            return ReadDigits(SerialParameter);
        }

        public DriverSoftwareVersion GetSwVersion()
        {
            byte[] major = loader.Load(SwVersionMajorParameter);
            byte[] minor = loader.Load(SwVersionMinorParameter);
            if (major == null || minor == null)
            {
                return null;
            }
            return new DriverSoftwareVersion(major[0], minor[0], null);
        }

        public char? GetProductRevision()
        {
            byte[] revision = loader.Load(ProductRevisionParameter);
            if (revision == null || revision[0] == 0)
            {
                return null;
            }
            return (char)revision[0];
        }

        public uint? GetHardwareRevision()
        {
            return loader.Load(HardwareRevisionParameter)?[0];
        }

        /// <summary>
        /// For example "6418488577800" followed by zero bytes gives 6418488577800; an empty,
        /// unreadable or non-digit string gives -1.
        /// </summary>
        private long ReadDigits(string parameterName)
        {
            byte[] bytes = loader.Load(parameterName);
            if (bytes == null)
            {
                return -1;
            }
            string text = Encoding.ASCII.GetString(bytes.TakeWhile(b => b != 0).ToArray());
            if (text.Length == 0 || !text.All(char.IsDigit))
            {
                return -1;
            }
            return long.Parse(text);
        }
    }
}
