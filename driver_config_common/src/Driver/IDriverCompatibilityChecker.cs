/*
 * Decides whether a driver, given by GTIN and software version, is compatible.
 */
namespace driver_config_common.src.Driver
{
    public interface IDriverCompatibilityChecker
    {
        bool IsCompatible(long gtin, DriverSoftwareVersion swVersion);
    }
}
