/*
 * Uploads one group instance's configuration to a device. When a parameter map is given, it builds
 * an operator for mapped parameters. For DALI it also gets an endpoint and a bank-closing action,
 * and it picks NFC or DALI settings for non-scripted writes. Without a map all of these stay null
 * and are passed on as null. It then optionally writes non-scripted parameters, and afterwards has
 * the parser run the scripts against the instance's configuration.
 */
using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.DeviceParameterMaps;
using driver_config_common.src.DriverInterfaces;
using System;
using System.Collections.Generic;

namespace driver_config_common.src.Driver.IO
{
    public class GroupUploader : IGroupUploader
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly IParser parser;

        public GroupUploader(IParser pa)
        {
            parser = pa;
        }

        public void UploadGroups(
            ProductDescription productDescription,
            IHardwareInterfaces hw, 
            ParameterMap map, 
            IInternalVariableSelector internalVariableSelector, 
            IEnumerable<Script> scripts, 
            bool viaNFC, 
            Dictionary<GroupInstance, IInstanceConfig> mode_config,
            GroupInstance instance,
            bool skip_nonscripted,
            NonScriptedExecutor.GroupsEnabled groupsEnabled
            )
        {
            IMappedParameterOperator parameterOperator = null;
            driver_config_common.src.DriverInterfaces.DALI.IDaliEndpoint dali_endpoint = null;
            Action close_banks_function = null;

            NonScriptedExecutor.INonScriptedSettings nonScriptedSettings = null;

            if (map != null)
            {
                (parameterOperator, dali_endpoint, close_banks_function) = InstanceMappedParameterOperatorCreator.Create(hw, map, viaNFC, instance);

                if (viaNFC)
                {
                    // The NFC path reaches the device through the mapped parameter operator, and
                    // the DALI path through the endpoint returned by the creator.
                    nonScriptedSettings = new NonScriptedExecutor.NFCNonScriptedSettings(parameterOperator);
                }
                else
                {
                    nonScriptedSettings = new NonScriptedExecutor.DaliNonScriptedSettings(dali_endpoint);
                }
            }


            // This lookup runs before the try block, so an instance missing from mode_config
            // throws KeyNotFoundException before any parameter or script is written.
            IInstanceConfig modeConfig = mode_config[instance];

            try
            {
                //special case - e.g. a key must be written before any other changes can be accepted
                if (!skip_nonscripted)
                {
                    NonScriptedExecutor nonScriptedParameterBuilder = new NonScriptedExecutor(groupsEnabled
                                                                                                , productDescription.Funcbyte
                                                                                                , null
                                                                                                , nonScriptedSettings
                                                                                                );
                    nonScriptedParameterBuilder.writeNonScriptedParameters(modeConfig);
                }

                //parse config and send to device
                parser.ParseScripts(scripts, modeConfig, parameterOperator, internalVariableSelector, dali_endpoint, null);
            }
            finally
            {
                // Only DALI uploads set this; it runs last so banks stay open for every script
                // write, and also when writing or parsing throws.
                if(close_banks_function != null)
                {
                    close_banks_function();
                }
            }
        }
    }
}
