/*
 * Looks up product descriptions in a dictionary keyed by the GTIN's decimal string, where one GTIN
 * may list several descriptions for different software versions. A GTIN with exactly one
 * description is unversioned, and that entry is used whatever the device version. With several,
 * ConfigurationChooser picks the highest listed version not above the device's version, and the
 * description carrying that exact string is returned.
 */
using System.Linq;
using System.Collections.Generic;
using NLog;

namespace driver_config_common.src.Driver
{
    public class ProductDescriptionProvider : IProductDescriptionProvider
    {

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private ConfigurationChooser configChooser = new ConfigurationChooser();
        private readonly IDictionary<string, List<ProductDescription>> deviceDefinitions;
        private readonly Dictionary<string, ParameterLinks> groupParameterLinks;

        public ProductDescriptionProvider(IDictionary<string, List<ProductDescription>> devicesDef, Dictionary<string, ParameterLinks> group_links)
        {
            this.deviceDefinitions = devicesDef;
            this.groupParameterLinks = group_links;
        }

        /// <summary>
        /// Returns null when the dictionary is null or lacks the GTIN. It also returns null for a
        /// versioned GTIN when no listed version fits or when swVersion is null.
        /// </summary>
        public ProductDescription GetDeviceInfo(long gtin, DriverSoftwareVersion swVersion)
        {
            ProductDescription result = null;

            logger.Trace($"Getting product description for gtin {gtin}, swVersion {swVersion}");

            if (deviceDefinitions != null && deviceDefinitions.ContainsKey(gtin.ToString()))
            {
                (bool is_versioned, string version) = FindConfigurationVersion(gtin, swVersion);

                if(is_versioned && (null == version))
                {
                    logger.Debug("Product descriptions available for gtin, but none are suitable");
                    return null;
                }

                if (null == version)
                {
                    // Only a single-entry GTIN reaches this with a null version, so First() takes
                    // its only description.
                    result = deviceDefinitions[gtin.ToString()].First();
                }
                else
                {
                    // The chosen string was taken from this same list, so at least one description
                    // matches.
                    result = (deviceDefinitions[gtin.ToString()].Where(a => a.SoftwareVersion == version).First());
                }

                logger.Debug("Compatible product description found for gtin from swVersion " + version);

            }
            else
            {
                logger.Info($"Device GTIN entry for {gtin} not found in device definition dictionary");
            }

            return result;
        }

        public (bool is_versioned, string product_version) FindConfigurationVersion(long gtinLong, DriverSoftwareVersion swVersion)
        {
            var gtin = gtinLong.ToString() ?? "";

            // Throws NotSupportedException for an unknown GTIN. GetDeviceInfo checks the key
            // first, but direct callers can hit this.
            if (false == this.deviceDefinitions.TryGetValue(gtin, out var products))
            {
                throw new System.NotSupportedException($"Device with GTIN {gtin} not found in device definition file.");
            }

            if (null == swVersion)
            {
                // Without a device version, one description gives (false, null) and any other
                // count gives (true, null). Zero descriptions therefore yield no match.
                return (!(products.Count == 1), null );
            }
            
            var unversionedProductExists = products.Count == 1;
            
            if (!unversionedProductExists)
            {
                var versionStrings = products.Select(a => a.SoftwareVersion).ToList();
                // The chooser parses swVersion's string form and every listed SoftwareVersion with
                // System.Version. E.g. device 2.5 with listed 1.0.0 and 2.1.0 returns (true,
                // "2.1.0").
                string softwareVersion = configChooser.GetHighestCompatibleVersion(versionStrings, swVersion.ToString());
                return (true, softwareVersion);
            }
            else
            {
                return (false, null);
            }
        }

        public bool IsKnownGTIN(long gtin)
        {
            // Uses the same decimal-string key form as the other lookups.
            return deviceDefinitions.ContainsKey(gtin.ToString());
            
        }


    }
}
