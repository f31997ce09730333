/*
 * Contracts for finding a product's description and parameter map. Lookups are keyed by the long
 * GTIN plus the driver software version. The loader also takes the memory map versions.
 */
using driver_config_common.src.Driver.DeviceParameterMaps;
using driver_config_common.src.Driver.ParameterMaps;

namespace driver_config_common.src.Driver
{
    public interface IProductDescriptionLoader
    {
        (ProductDescription productDescription, ParameterMap parameterMap) ReadDeviceDescriptionWhenReadingDevice(long gtin, DriverSoftwareVersion swVersion, MemMapVersions mapV);
    }

    public interface IProductDescriptionProvider
    {
        (bool is_versioned, string product_version) FindConfigurationVersion(long gtinLong, DriverSoftwareVersion swVersion);
        ProductDescription GetDeviceInfo(long gtin, DriverSoftwareVersion swVersion);
        bool IsKnownGTIN(long gtin);
    }
}
