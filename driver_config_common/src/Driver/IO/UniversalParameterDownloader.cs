/*
 * Reads a device's parameters into one config per driver mode and group instance. When the
 * interface is NFC and the device is Infineon, a single config for the Default mode and Instance1
 * is seeded with constants and filled by the Infineon loader from the hardware buffer. Otherwise,
 * for each transactable mode and each instance in that mode's description, it creates a mapped
 * parameter operator and endpoint and gathers the transaction script groups for the instance's
 * groups. It merges their parameter links with the description's inter-group links, seeds the
 * constants, and then fills one fresh config per instance. Non-scripted parameters are read first
 * and the read scripts run second.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;

using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.Features;
using driver_config_common.src.Driver.IO.InfineonNLM;
using driver_config_common.src.Driver.Parameters;
using driver_config_common.src.DriverInterfaces;
using driver_config_common.src.DriverInterfaces.DALI;
using driver_config_common.src.Driver.DeviceParameterMaps;
using NLog;
   
namespace driver_config_common.src.Driver.IO
{
    public class UniversalParameterDownloader : IUniversalParameterDownloader
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Supplies script groups with their parameter links and transaction info, looked up by
        /// group identifier.
        /// </summary>
        private readonly IFeaturegroupTransactionInfoStore txInfoStore;
        private readonly IInfineonParameterLoader infineonParameterLoader;
        /// <summary>
        /// Only the Infineon path passes these feature groups on.
        /// </summary>
        private readonly IImmutableDictionary<string, FeatureGroup> featureGroups;
        private readonly IParser parser;
        /// <summary>
        /// Decides which modes are read, based on the product description and the parameter
        /// accessibility.
        /// </summary>
        private readonly AvailableModeCalculator modeCalculator;

        /// <summary>
        /// Dependencies are stored as given and none are checked for null.
        /// </summary>
        public UniversalParameterDownloader(
                IFeaturegroupTransactionInfoStore tis,
                IInfineonParameterLoader ipl,
                IParser p,
                IImmutableDictionary<string, FeatureGroup> fgs,
                AvailableModeCalculator modeCalc
            )
        {
            this.txInfoStore = tis;
            this.infineonParameterLoader = ipl;
            this.parser = p;
            this.featureGroups = fgs;
            this.modeCalculator = modeCalc;
        }

        /// <summary>
        /// Returns one config per transactable mode and instance. The NFC and Infineon combination
        /// reads only the Default mode, Instance1.
        /// </summary>
        public Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig> > ReadMainConfig(
                ProductDescription productDescription,
                IHardwareInterfaces hw,
                ParameterAccessibility parameterAccessibility,
                Func<GroupInstance, ScriptGroup> buildAutoScriptGroup,
                bool isInfineon,
                bool isNFC,
                ParameterMap map,
                Action foundIncompatibleConnMode,
	            bool include_stats
            )
        {
            logger.Trace("ReadMainConfig()");
            
            // Both flags must be set; NFC alone or Infineon alone takes the general path below.
            if (isNFC && isInfineon)
            {
                var id = productDescription.ModeDescriptions[DriverMode.Default][GroupInstance.Instance1];
                var infineonCfg = new InstanceConfig();
                // Constants are seeded first so that loaded parameters can overwrite them.
                foreach (var kvp in id.Constants) {
                    infineonCfg.SetValue(kvp.Key, kvp.Value);
                }
                infineonParameterLoader.LoadAllParametersInfineon(
                    infineonCfg,
                    hw.Buffer,
                    id.Groups,
                    this.featureGroups,
                    include_stats
                );
                return new Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>>()
                {
                    [DriverMode.Default] = new Dictionary<GroupInstance, IInstanceConfig>()
                        { [GroupInstance.Instance1] = infineonCfg }
                };
            }else{
                // Only these modes appear in the result; other modes in the description get no
                // entry.
                var transactableModes = modeCalculator.GetTransactableModes(
                    productDescription,
                    parameterAccessibility
                );

                var defaultConfig = new Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig> >();
                foreach (DriverMode mode in transactableModes)
                {
                    Dictionary<GroupInstance, IInstanceConfig> config = new Dictionary<GroupInstance, IInstanceConfig>();
                    // Each instance gets its own operator, link parser and config, so values never
                    // carry over between instances.
                    foreach (GroupInstance instance in productDescription.ModeDescriptions[mode].Keys)
                    {
                        InstanceDescription id = productDescription.ModeDescriptions[mode][instance];
                        
                        var all_groups = new List<string>(id.Groups);

                        if (! include_stats)
                        {
                            // This removes from a copy, so the description keeps its Stats group
                            // for later reads and uploads.
                            all_groups.RemoveAll(a => a == "Stats");
                        }

                        logger.Debug( "Downloading parameters for instance {} in mode {} with groups {}", instance, mode, string.Join(",", all_groups));

                        (IMappedParameterOperator mappedParameterOperator, IDaliEndpoint endPoint, Action close_banks_function) = InstanceMappedParameterOperatorCreator.Create(hw, map, isNFC, instance);

                        // A null group means the read runs without auto scripts.
                        ScriptGroup auto_scriptgroup = null;
                        // Auto scripts are skipped for the Shared instance in modes other than
                        // Default.
                        if (mode == DriverMode.Default || instance != GroupInstance.Shared)
                        {
                            // The null-conditional call also leaves auto_scriptgroup null when no
                            // builder is given.
                            auto_scriptgroup = buildAutoScriptGroup?.Invoke(instance);
                        }
                        // All script group kinds are taken for the download, while the upload
                        // takes only regular groups.
                        var tx_scriptgroups = txInfoStore.GetTxInfoMatchingMultipleGroupIdentifiers(all_groups, ScriptGroupSelection.All);
                        // The combined links are used both by the non-scripted reads and by the
                        // scripts, so both resolve linked parameters the same way.
                        ParameterLinkParser vmp = new ParameterLinkParser(ParameterLinkCombiner.CombineLinks(id.InterGroupParameterLinks, tx_scriptgroups.Select(a => a.links)));
                        
                        // Constants are seeded first, so values read afterwards overwrite any
                        // constant with the same identifier.
                        InstanceConfig instanceConfig = new InstanceConfig();
                        foreach (var kvp in id.Constants) {
                            instanceConfig.SetValue(kvp.Key, kvp.Value);
                        }
                        // Non-scripted parameters are read before the scripts, so scripts and
                        // calculations can use them.
                        ReadNonScripted(
                            productDescription,
                            isNFC,
                            foundIncompatibleConnMode,
                            all_groups,
                            mappedParameterOperator,
                            endPoint,
                            instanceConfig,
                            vmp
                        );

                        // ToList builds a new list here, so the auto group appended inside
                        // ReadScripted changes only this list and not the store's data.
                        ReadScripted(isNFC, mappedParameterOperator, endPoint, auto_scriptgroup, tx_scriptgroups.Select(a=>a.tx_info).ToList(), instanceConfig, vmp);
                        
                        config.Add(instance, instanceConfig);
                    }
                    defaultConfig.Add(mode, config);
                }
                return defaultConfig;
            }
        }
        
        /// <summary>
        /// The auto script group is appended last, so its read scripts run after the transaction
        /// groups. Note that this mutates the list passed in.
        /// </summary>
        private void ReadScripted(bool isNFC, IMappedParameterOperator mappedParameterOperator, IDaliEndpoint endPoint, ScriptGroup auto_scriptgroup, List<ScriptGroup> tx_scriptgroups, InstanceConfig instanceConfig, ParameterLinkParser vmp)
        {
            if (auto_scriptgroup != null)
            {
                tx_scriptgroups.Add(auto_scriptgroup);
            }
            
            // The read scripts are chosen with the NFC flag, so the same groups can yield
            // different scripts for NFC and DALI.
            var read_scripts = tx_scriptgroups.GetReadScripts(isNFC);

            // No internal variable selector is passed during reads; the endpoint and the link
            // parser are the same ones used for the non-scripted reads.
            parser.ParseScripts(read_scripts, instanceConfig, mappedParameterOperator, default_iv_selector: null, dali_endpoint: endPoint, vmp: vmp);
        }

        private static void ReadNonScripted(ProductDescription productDescription, bool isNFC, Action foundIncompatibleConnMode, List<string> group_ids, IMappedParameterOperator mappedParameterOperator, IDaliEndpoint endPoint, InstanceConfig instanceConfig, ParameterLinkParser vmp)
        {
            NonScriptedExecutor.INonScriptedSettings settings;
            // DALI reads go through the endpoint and NFC reads through the mapped operator; only
            // one of them is handed to the executor.
            if (! isNFC)
            {
                settings = new NonScriptedExecutor.DaliNonScriptedSettings(endPoint);
            }
            else
            {
                settings = new NonScriptedExecutor.NFCNonScriptedSettings(mappedParameterOperator);
            }
            // GroupsEnabled limits the non-scripted reads to group_ids, so a filtered-out Stats
            // group is not read here either.
            var nonScriptedExecutor = new NonScriptedExecutor(
                new NonScriptedExecutor.GroupsEnabled(group_ids),
                productDescription.Funcbyte,
                vmp,
                settings
            );
            // The callback fires only when the connector mode is reported incompatible and a
            // handler is given.
            if ( nonScriptedExecutor.loadNonScriptedParameters(instanceConfig) == ConnectorModeState.Incompatible && foundIncompatibleConnMode != null) {
                foundIncompatibleConnMode();
            }
        }
    }
}
