/*
 * Builds the loader, provider, script store, main-config loader and uploader objects that all
 * derive from a loaded file object store and its feature groups. The only shared state is the
 * parameter map loader given at construction, which every product description loader receives.
 * CreateStore accepts only a store whose has_loaded flag is set and throws otherwise. The provider
 * and the store both read fos.deviceDescriptions, so that data must already be populated before
 * either is created.
 */
using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.IO;
using driver_config_common.src.Driver.IO.InfineonNLM;
using driver_config_common.src.Driver;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using driver_config_common.src.Driver.Features;

namespace driver_config_common.src
{
    public class FileObjectDependentFactory : IFileObjectDependentFactory
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Kept for the factory's lifetime, so every loader CreateLoader returns shares this same
        /// parameter map loader instance.
        /// </summary>
        private readonly Driver.ParameterMaps.ParameterMapLoader parameterMapLoader;

        public FileObjectDependentFactory(Driver.ParameterMaps.ParameterMapLoader parameterMapLoader)
        {
            this.parameterMapLoader = parameterMapLoader;
        }

        public IProductDescriptionLoader CreateLoader(IProductDescriptionProvider pdp)
        {
            logger.Debug("Creating product description loader");
            return new ProductDescriptionLoader(parameterMapLoader, pdp);
        }

        public IProductDescriptionProvider CreateProductDescriptionProvider(IFileObjectStore fs)
        {
            logger.Debug("Creating product description provider");
            // The provider gets the device list together with the parameter links collected across
            // all feature groups.
            return new ProductDescriptionProvider(fs.deviceDescriptions.devices, fs.deviceDescriptions.featureGroups.GetParameterLinks());
        }

        public IFeaturegroupTransactionInfoStore CreateStore(IFileObjectStore fos)
        {
            logger.Debug("Creating script group store");

            // Groups with no raw scripts are skipped, so they get no entry in the resulting store.
            if (fos.has_loaded)
            {
                Dictionary<string, FeaturegroupTransactionInfoStore.FeatureGroupTransactionInfo> groupScripts = new Dictionary<string, FeaturegroupTransactionInfoStore.FeatureGroupTransactionInfo>();
                foreach (var fg in fos.deviceDescriptions.featureGroups)
                {
                    FeatureGroupRawScripts rs = fg.Value.Scripts;
                    if (rs.IsEmpty)
                    {
                        continue;
                    }
                    // Each interface is optional: a group with only DALI scripts gets a null NFC
                    // pair and vice versa, and loadFinalize stays null unless the raw scripts
                    // carry one.
                    GroupHWInterfaceScripts daliScripts = null;
                    GroupHWInterfaceScripts nfcScripts = null;
                    Script loadFinalize = null;
                    if (rs.HasDali)
                    {
                        daliScripts = new GroupHWInterfaceScripts(new Script(rs.Read), new Script(rs.Write));
                    }
                    if (rs.HasNFC)
                    {
                        nfcScripts = new GroupHWInterfaceScripts(new Script(rs.ReadNFC), new Script(rs.WriteNFC));
                    }
                    if (rs.LoadFinalize != null)
                    {
                        loadFinalize = new Script(rs.LoadFinalize);
                    }

                    ScriptGroup scriptGroup = new ScriptGroup(nfcScripts, daliScripts, loadFinalize);
                    // Each entry is keyed by the feature group's own key and also carries that
                    // group's intra-group parameter links and type.
                    groupScripts.Add(fg.Key, new FeaturegroupTransactionInfoStore.FeatureGroupTransactionInfo(scriptGroup, fg.Value.IntraGroupParameterLinks, fg.Value.Type));
                }
                return new FeaturegroupTransactionInfoStore(groupScripts);
            }
            else
            {
                // The check runs before any feature group is read, so an unloaded store never
                // yields a partial result.
                throw new ArgumentException("Given file object store was not initialized");
            }

        }

        public IMainConfigLoader CreateMainConfigLoader(IFeaturegroupTransactionInfoStore tis, IParser pa, ImmutableDictionary<string, FeatureGroup> groups)
        {
            logger.Debug("Creating MainConfigLoader");
            return new MainConfigLoader(tis, pa, groups);
        }

        public InfineonNFCFullParameterUploader CreateInfineonNFCFullParameterUploader(ImmutableDictionary<string, FeatureGroup> featureGroups)
        {
            logger.Debug("Creating InfineonNFCFullParameterUploader");
            return new InfineonNFCFullParameterUploader(featureGroups);
        }
    }
}
