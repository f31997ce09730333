using driver_config_common.src.Driver;
using driver_config_common.src.Driver.ParameterMaps;

namespace driver_config_common.src.DriverInterfaces.NFC.Bootstrappers
{
    /// <summary>
    /// Reads one 4-byte block of a tag; false when the read failed.
    /// </summary>
    public delegate bool readDelegate(byte bank, out byte[] data);

    public interface IBootstrapperFactory
    {
        IST_DriverBootstrapper GetBootstrapper(MemMapVersions versions, readDelegate read);
    }

    /// <summary>
    /// Reads the identity of a driver with an ST tag.
    /// </summary>
    public interface IST_DriverBootstrapper
    {
        /// <summary>-1 when the GTIN can't be read.</summary>
        long GetGTIN();
        /// <summary>-1 when the serial can't be read.</summary>
        long GetSerial();
        DriverSoftwareVersion GetSwVersion();
        char? GetProductRevision();
        uint? GetHardwareRevision();
    }

    public interface IBootstrapParameterLoaderFactory
    {
        BootstrapParameterLoader GetLoader(MemMapVersions versions, ILiveByteReader reader);
    }

    public class STBootstrapperFactory : IBootstrapperFactory
    {
        private readonly IBootstrapParameterLoaderFactory loaderFactory;

        public STBootstrapperFactory(IBootstrapParameterLoaderFactory loaderFactory)
        {
            this.loaderFactory = loaderFactory;
        }

        public IST_DriverBootstrapper GetBootstrapper(MemMapVersions versions, readDelegate read)
        {
            return new STBootstrapper(loaderFactory.GetLoader(versions, new LiveByteReader(read)));
        }
    }
}
