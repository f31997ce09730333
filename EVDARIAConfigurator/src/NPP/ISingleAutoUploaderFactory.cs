/*
 * Declares the factory that turns a per-mode configuration and its supporting services into a
 * ready ISingleAutoUploader, so callers never build the uploader's helpers themselves.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Elvotra;
using driver_config_common.src.Driver;
using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.Features;
using driver_config_common.src.Driver.IO;

namespace NPP
{
    public interface ISingleAutoUploaderFactory
    {
        /// <summary>
        /// Inputs are instance configs grouped by mode, the upload and transaction-store services,
        /// feature groups keyed by name, the programmed-status check mode and a serial list.
        /// </summary>
        ISingleAutoUploader CreateSingleAutoUploader(
            Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> config,
            IProductDescriptionProvider productDescriptionProvider,
            IUniversalParameterUploader scriptGroupExecutor,
            IFeaturegroupTransactionInfoStore scriptGroupStore,
            IImmutableDictionary<string, FeatureGroup> featureGroups,
            CheckDriverProgrammingStatusBy checkProgrammed,
            List<long> all_programmed_serials);
    }
}
