/*
 * Declares the loader that picks a parameter map for a device's memory map versions.
 */
using driver_config_common.src.Driver.DeviceParameterMaps;

namespace driver_config_common.src.Driver.ParameterMaps
{
    public interface IParameterMapLoader
    {
        ParameterMap GetParameterMap(MemMapVersions versions);
    }
}
