/*
 * Writes the Default mode, Instance1 configuration of an Infineon NLM driver into an NFC buffer.
 * UploadTo takes that single instance and the groups the product description lists for it. It
 * gathers each writable parameter of the Regular groups into an id-to-value map and hands the map
 * to the mapper. It returns the mapper's success flag, with Default as the only mode written.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.DeviceParameterMaps;
using driver_config_common.src.Driver.Features;
using driver_config_common.src.DriverInterfaces;
using driver_config_common.src.DriverInterfaces.NFC;
using NLog;

namespace driver_config_common.src.Driver.IO.InfineonNLM
{
    public class InfineonNFCFullParameterUploader : IUniversalParameterUploader
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private readonly IImmutableDictionary<string, FeatureGroup> featureGroups;
        /// <summary>
        /// Builds the mapper with its whole CLO encoding chain: calculator, serializer and
        /// four-point serializer.
        /// </summary>
        private readonly InfineonNLMNFCMapper infineonMapper = new(new InfineonCLOByteCalculator(new InfineonReferencePointCalculator(), new AllCloRefPointSerializer(new InfineonClo4RefPointSerializer())));
        public InfineonNFCFullParameterUploader(IImmutableDictionary<string, FeatureGroup> fgs)
        {
            featureGroups = fgs;
        }
        /// <summary>
        /// Only productDescription, mainConfig and hw are used. If mainConfig lacks Default or
        /// Instance1, its indexer throws KeyNotFoundException.
        /// </summary>
        public (bool success, IEnumerable<DriverMode> modes) UploadTo(ProductDescription productDescription, Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> mainConfig, IHardwareInterfaces hw, ParameterAccessibility parameterAccessibility, ParameterMap map, IInternalVariableSelector internalVariableSelector, bool viaNFC)
        {
            logger.Trace("UploadTo being run");
            IEnumerable<DriverMode> modes = [DriverMode.Default];
            return (WriteAllParametersInfineon(mainConfig[DriverMode.Default][GroupInstance.Instance1], hw.Buffer, productDescription.ModeDescriptions[DriverMode.Default][GroupInstance.Instance1].Groups, featureGroups), modes);
        }
        private bool WriteAllParametersInfineon(IInstanceConfig instanceConfig, INFCBuffer buffer, IEnumerable<string> groupsToWrite, IImmutableDictionary<string, FeatureGroup> featureGroupsToUse)
        {
            Dictionary<string, object> keyValuePairs = [];
            foreach(string groupName in groupsToWrite)
            {
                // Every listed group must exist in the dictionary, or the indexer throws.
                FeatureGroup fg = featureGroupsToUse[groupName];
                if(fg.Type == FeatureGroup.GroupType.Regular)
                {
                    foreach (Parameter p in fg.Parameters)
                    {
                        // Only parameters not flagged read-only are sent to the mapper.
                        if (p.Readonly != true)
                        {
                            string param_id = p.Id;
                            // A parameter shared by several groups is taken once, from the first
                            // group that lists it.
                            if (!keyValuePairs.ContainsKey(param_id))
                            {
                                object value = instanceConfig.GetValue(param_id);
                                keyValuePairs.Add(param_id, value);
                            }
                        }
                    }
                }
            }
            // The mapper stops and returns false at the first id it cannot write.
            return infineonMapper.Write(buffer, keyValuePairs);
        }
    }
}
