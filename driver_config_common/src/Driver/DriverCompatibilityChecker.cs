/*
 * Decides whether another device can share configuration with the device fixed at construction.
 * Both must have the same GTIN and resolve, through the product description provider, to the same
 * configuration version string for their software versions. The stored GTIN and version are always
 * the first side of the comparison.
 */
using System;

namespace driver_config_common.src.Driver
{
    public class DriverCompatibilityChecker : IDriverCompatibilityChecker
    {
        private IProductDescriptionProvider productDescriptions;
        private long gtin;
        private DriverSoftwareVersion swVersion;

        public DriverCompatibilityChecker(IProductDescriptionProvider descrProvider, long dev_gtin, DriverSoftwareVersion sw_ver)
        {
            this.productDescriptions = descrProvider;
            this.gtin = dev_gtin;
            this.swVersion = sw_ver;
        }

        public bool IsCompatible(long gtin_other, DriverSoftwareVersion swVersion_other)
        {
            return DevicesCompatible(gtin, swVersion, gtin_other, swVersion_other);
        }
        
        private bool DevicesCompatible(long gtin1, DriverSoftwareVersion version1, long gtin2, DriverSoftwareVersion version2)
        {
            // same LEDset
            if (gtin1 != gtin2)
                return false;

            // see which configuration is active
            string configVersionString1 = productDescriptions.FindConfigurationVersion(gtin1, version1).Item2;
            // Item2 of the provider's result is the configuration version string. A null means the
            // device has no such versioning, and two nulls compare equal in the next check, so
            // they count as compatible. One null with one non-null string is not compatible.
            string configVersionString2 = productDescriptions.FindConfigurationVersion(gtin2, version2).Item2;

            // no evdaria versioning
            if (configVersionString1 == configVersionString2)
                return true;

            // evdaria not supported for either one of devices
            if (configVersionString1 == null || configVersionString2 == null)
                return false;
            
            return configVersionString1.Equals(configVersionString2);
        }
    }
}
