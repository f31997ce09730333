/*
 * Compares a driver's read configuration with a reference configuration, mode by mode and instance
 * by instance, using DeviceConfigurationComparer. The instances checked for each mode come from
 * the mode descriptions given to the constructor, not from either configuration. The result pair
 * tells whether no differences were found and whether any comparison modified reference values.
 * When values are modified, the caller's reference dictionary is updated in place with new
 * InstanceConfig objects.
 */
using driver_config_common.src.Driver.IO;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace driver_config_common.src.Driver.Config
{
    public class ConfigurationVerifier: IConfigurationVerifier
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Creates and initializes a configuration verifier object with the given mode descriptions as reference
        /// </summary>
        /// <param name="driverModeDescriptions"></param>
        public ConfigurationVerifier(Dictionary<DriverMode, Dictionary<GroupInstance, InstanceDescription>> driverModeDescriptions)
        {
            this.driverModeDescriptions = driverModeDescriptions;
        }

        private readonly Dictionary<DriverMode, Dictionary<GroupInstance, InstanceDescription>> driverModeDescriptions;

        /// <summary>
        /// Item1 is true only when no compared instance has differences; item2 is true when any
        /// comparison set HasModifiedOriginalDynVars. readValueIsAlwaysCorrect is passed unchanged
        /// to every comparison.
        /// </summary>
        public (bool, bool) DoVerifyOf(Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> reference, IEnumerable<DriverMode> modes_to_verify, Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> driver_config, DriverMode current_driver_mode, string[] readValueIsAlwaysCorrect)
        {
            DeviceConfigurationComparer comparer = new DeviceConfigurationComparer();

            if (driver_config == null)
            {
                logger.Error("Null driver config given to verify");
                throw new ArgumentNullException(nameof(driver_config));
            }

            // Every requested mode is checked against both configurations before anything is
            // compared, so a missing mode returns (false, false) without touching the reference.
            foreach(DriverMode mode in modes_to_verify)
            {
                if(!reference.ContainsKey(mode))
                {
                    logger.Debug($"Reference configuration did not define mode {mode} that was to be verified");
                    return (false, false);
                }
                if (!driver_config.ContainsKey(mode))
                {
                    logger.Debug($"Reference configuration did not define mode {mode} that was to be verified");
                    return (false, false);
                }
            }

            Dictionary<DriverMode, Dictionary<GroupInstance, DeviceConfigurationComparer.Result>> all_results = new Dictionary<DriverMode, Dictionary<GroupInstance, DeviceConfigurationComparer.Result>>();
            foreach (DriverMode mode in modes_to_verify)
            {
                var reference_instance_to_mode = reference[mode];
                Dictionary<GroupInstance, DeviceConfigurationComparer.Result> instance_results = new Dictionary<GroupInstance, DeviceConfigurationComparer.Result>();
                // A mode missing from the descriptions, or a described instance missing from
                // either configuration, throws KeyNotFoundException at the lookups below.
                foreach (GroupInstance instance in driverModeDescriptions[mode].Keys)
                {
                    // The shared instance is verified only in the Default mode or in the mode the
                    // driver is currently in.
                    if (instance == GroupInstance.Shared && mode != DriverMode.Default && mode != current_driver_mode)
                    {
                        logger.Debug("Skipping shared instance for mode {}", mode);
                        continue;
                    }
                    var reference_instance = reference_instance_to_mode[instance];
                    var verify_instance = driver_config[mode][instance];

                    logger.Debug("Verifying parameters for instance {} in mode {} with groups {}", instance, mode, String.Join(",", driverModeDescriptions[mode][instance].Groups));

                    // Reverify with new information
                    Dictionary<string, object> verify_values = reference_instance.AsDictionary;
                    var result = comparer.Compare(verify_values, verify_instance.AsDictionary, readValueIsAlwaysCorrect);
                    if (result.HasModifiedOriginalDynVars)
                        reference_instance_to_mode[instance] = new InstanceConfig(verify_values);

                    instance_results.Add(instance, result);
                }
                all_results.Add(mode, instance_results);
            }

            // Check all komparison results
            bool success = true;
            bool contains_modified_original_dynvars = false;
            foreach (DriverMode mode in all_results.Keys)
            {
                foreach (GroupInstance instance in all_results[mode].Keys)
                {
                    DeviceConfigurationComparer.Result result = all_results[mode][instance];
                    if (result.Differences.Count > 0)
                        success = false;

                    if (result.HasModifiedOriginalDynVars)
                        contains_modified_original_dynvars = true;
                }
            }

            return (success, contains_modified_original_dynvars);
        }
    }
}
