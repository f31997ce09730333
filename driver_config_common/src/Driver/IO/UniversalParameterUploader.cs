/*
 * Writes edited configs back to a device, one mode and instance at a time. The modes come from the
 * transactable set, narrowed to Default and the mode that the mode finder reads from the product's
 * bootstrap info and the config. For each instance in such a mode, the regular scripts for the
 * instance's groups are fetched and handed, with the whole mode's config, to the group uploader.
 * The uploader also writes non-scripted parameters limited to those groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using driver_config_common.src.Driver.Config;
using driver_config_common.src.DriverInterfaces;
using driver_config_common.src.Driver.DeviceParameterMaps;
using NLog;

namespace driver_config_common.src.Driver.IO
{
    public class UniversalParameterUploader : IUniversalParameterUploader
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private readonly AvailableModeCalculator modeCalculator;
        private readonly IGroupUploader groupUploader;
        /// <summary>
        /// Maps a set of group identifiers and a selection kind to the scripts that belong to them.
        /// </summary>
        private readonly Func<(IEnumerable<string>, ScriptGroupSelection), IEnumerable<Script>> getScripts;
        private readonly DriverModeFinder modeFinder;

        public UniversalParameterUploader(
            AvailableModeCalculator modeCalc,
            IGroupUploader grpUploader,
            Func<(IEnumerable<string>, ScriptGroupSelection), IEnumerable<Script>> getScripts_,
            DriverModeFinder modeFinder
        )
        {
            this.modeCalculator = modeCalc;
            this.groupUploader = grpUploader;
            this.getScripts = getScripts_;
            this.modeFinder = modeFinder;
        }

        public (bool success, IEnumerable<DriverMode> modes) UploadTo(
            ProductDescription productDescription,
            Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> mainConfig,
            IHardwareInterfaces hw,
            ParameterAccessibility parameterAccessibility,
            ParameterMap map,
            IInternalVariableSelector internalVariableSelector,
            bool viaNFC
        )
        {
            logger.Trace("UploadTo being run");
            var transactableModes = modeCalculator.GetTransactableModes(
                productDescription,
                parameterAccessibility
            );
            // The mode is derived from the bootstrap info and the config being uploaded.
            var driver_mode_in_config = modeFinder.GetDriverMode(
                productDescription.MultiModeBootstrapInfo,
                mainConfig
            );
            // Only Default and the mode currently selected in the config are uploaded. The result
            // lists these modes.
            var to_upload_modes = transactableModes.Where((m)=>m == DriverMode.Default || m == driver_mode_in_config);

            foreach (DriverMode mode in to_upload_modes)
            {
                // mainConfig must hold an entry for each mode uploaded, otherwise this indexer
                // throws.
                var config = mainConfig[mode];
                // Every instance in the mode's description must have an entry in mainConfig,
                // otherwise the indexer throws.
                foreach (GroupInstance instance in productDescription.ModeDescriptions[mode].Keys)
                {
                    // Group identifiers come straight from the description, so the Stats filtering
                    // done on download is not applied here.
                    var group_ids = productDescription.ModeDescriptions[mode][instance].Groups;
                    IInstanceConfig instanceConfig = config[instance];

                    logger.Debug( "Uploading parameters for instance {} in mode {} with groups {}", instance, mode, string.Join(",", group_ids));

                    // Only regular script groups are used for the upload.
                    IEnumerable<Script> exec_scripts = getScripts((group_ids, ScriptGroupSelection.OnlyRegular));

                    // The whole mode config is passed together with the instance, and
                    // skip_nonscripted is false, so non-scripted parameters of these groups are
                    // written as well as scripted ones.
                    groupUploader.UploadGroups(
                        productDescription,
                        hw,
                        map,
                        internalVariableSelector,
                        exec_scripts,
                        viaNFC,
                        config,
                        instance,
                        skip_nonscripted: false,
                        new NonScriptedExecutor.GroupsEnabled(group_ids)
                    );
                }
            }

            logger.Trace("UploadTo finished successfully");
            
            // Failures surface as exceptions, so the false branch of success is never returned
            // here.
            return (true, to_upload_modes); //If we get this far, we've succeeded
        }
    }
}
