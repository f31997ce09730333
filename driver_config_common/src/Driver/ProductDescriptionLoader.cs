/*
 * Finds the product description for a device and, when one exists, loads the parameter map that
 * matches its memory map versions.
 */
using driver_config_common.src.Driver.DeviceParameterMaps;
using driver_config_common.src.Driver.ParameterMaps;

namespace driver_config_common.src.Driver
{
    public class ProductDescriptionLoader : IProductDescriptionLoader
    {
        private readonly IParameterMapLoader parameterMapLoader;
        private readonly IProductDescriptionProvider descriptionProvider;

        public ProductDescriptionLoader(IParameterMapLoader paramMapLoader, IProductDescriptionProvider descrProvider)
        {
            this.parameterMapLoader = paramMapLoader;
            this.descriptionProvider = descrProvider;
        }

        /// <summary>
        /// The map loader is called only after a description is found; with none, both results are
        /// null. Exceptions from either dependency propagate, such as a missing map file.
        /// </summary>
        public (ProductDescription productDescription, ParameterMap parameterMap) ReadDeviceDescriptionWhenReadingDevice(long gtin, DriverSoftwareVersion swVersion, MemMapVersions mapV)
        {
            var desc = this.descriptionProvider.GetDeviceInfo(gtin, swVersion);
            if(desc == null)
            {
                return (null, null);
            }
            var paramMap = this.parameterMapLoader.GetParameterMap(mapV);

            return (desc, paramMap);
        }
    }
}
