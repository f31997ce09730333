/*
 * Builds an InstanceConfig for each mode and instance listed in a Configuration and returns them
 * as a map from mode to instance to config. Each config is filled first with its description's
 * device constants and then with the file's values, both passed through InstanceConfig.SetValue.
 * When requested, regular feature groups of the instance then select post-read scripts, which
 * IParser runs against that config using one shared ParameterLinkParser.
 */
using driver_config_common.src.Driver.Features;
using driver_config_common.src.Driver.IO;
using driver_config_common.src.Driver.Parameters;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace driver_config_common.src.Driver.Config
{
    /// <summary>
    /// Builds per-mode, per-instance configs from a configuration file.
    /// </summary>
    public class MainConfigLoader : IMainConfigLoader
    {
        public MainConfigLoader(IFeaturegroupTransactionInfoStore txInfoStore, IParser parser, ImmutableDictionary<string, FeatureGroup> featureGroups)
        {
            this.txInfoStore = txInfoStore;
            this.parser = parser;
            this.featureGroups = featureGroups;
        }

        private readonly IFeaturegroupTransactionInfoStore txInfoStore;
        private readonly IParser parser;
        private readonly ImmutableDictionary<string, FeatureGroup> featureGroups;

        /// <summary>
        /// Only modes and instances present in config.Parameters are built, and descriptions
        /// without file entries are ignored. Any exception from SetValue, such as a value that
        /// parses to null, stops the whole load.
        /// </summary>
        public Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> LoadConfigFromFile(Configuration config, Dictionary<DriverMode, Dictionary<GroupInstance, InstanceDescription>> modeDescriptions, bool with_common_post_read_calculate)
        {
            Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> base_config = new Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>>();
            foreach (var mode in config.Parameters.Keys)
            {
                Dictionary<GroupInstance, IInstanceConfig> mode_config = new Dictionary<GroupInstance, IInstanceConfig>();
                foreach (var instance in config.Parameters[mode].Keys)
                {
                    InstanceConfig instanceConfig = new InstanceConfig();
                    // Each mode and instance in the file must have a description, or the lookup
                    // throws.
                    InstanceDescription instance_desc = modeDescriptions[mode][instance];

                    // Constants are set first so that file values with the same key override them.
                    LoadDeviceConstants(instance_desc.Constants, instanceConfig);

                    foreach (var kv in config.Parameters[mode][instance])
                    {
                        // Values are parsed, not stored natively. A "linearDimmingCurve" entry
                        // also stores "_physicalMinimum", so "_physicalMinLin" or
                        // "_physicalMinLog" must already be present from the constants or an
                        // earlier entry.
                        instanceConfig.SetValue(kv.Key, kv.Value);
                    }

                    if (with_common_post_read_calculate)
                    {
                        // Scripts run only after all of the file's values are set, so they see the
                        // final loaded values and may change the same config.
                        PostReadCalculate(instanceConfig, instance_desc);
                    }
                    mode_config.Add(instance, instanceConfig);
                }
                base_config.Add(mode, mode_config);
            }
            return base_config;            
        }

        private void PostReadCalculate(InstanceConfig instanceConfig, InstanceDescription instanceDescription)
        {
            // Only regular feature groups of the instance select the post-read scripts, and every
            // group name must be in featureGroups.
            var multiGroupIdentifier =
                instanceDescription.Groups
                .Select(grpName => (grpName, featureGroups[grpName]))
                .Where(a => a.Item2.Type == FeatureGroup.GroupType.Regular)
                .Select(a => a.Item1);
            // Item1 of each pair holds the post-read script and may be null. Item2 holds the
            // group's parameter links.
            var groupParamLinks = txInfoStore.GetTxInfoMatchingMultipleGroupIdentifiers(multiGroupIdentifier, selection: ScriptGroupSelection.OnlyRegular);
            // One link parser combines inter-group links and the group links, and is shared by
            // every script run below.
            var parameterLinkParser = new ParameterLinkParser(ParameterLinkCombiner.CombineLinks(instanceDescription.InterGroupParameterLinks, groupParamLinks.Select(a => a.Item2)));

            // Scripts run one after another on the same config in the store's order, so a later
            // script sees changes made by earlier ones.
            foreach (var grp in groupParamLinks)
            {
                var link = grp.Item1;
                if (link == null)
                {
                    continue;
                }

                var script = link.common_post_read_calculate;
                // Check if the script is not empty
                if (script?.ScriptLines?.Any() == true)
                {
                    parser.ParseScript(link.common_post_read_calculate, instanceConfig, parameterLinkParser);
                }
            }
        }

        private void LoadDeviceConstants(Dictionary<string, object> constants, InstanceConfig instanceConfig)
        {
            if (constants != null)
            {
                
                foreach (var kv in constants)
                {
                    // Constants are parsed the same way as file values, so a constant "0xFF" is
                    // stored as int 255.
                    instanceConfig.SetValue(kv.Key, kv.Value);
                }
            }
        }
    }
}
