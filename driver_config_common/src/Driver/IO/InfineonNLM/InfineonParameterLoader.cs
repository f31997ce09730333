/*
 * Reads the parameters of the named feature groups from an Infineon NLM NFC buffer into an
 * instance configuration. It collects the ids of every Regular group, and of every SmartData group
 * when smart data is requested. The mapper decodes them all in one pass, and each decoded value
 * that is not null is stored.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using driver_config_common.src.Driver.Features;
using driver_config_common.src.DriverInterfaces.NFC;

namespace driver_config_common.src.Driver.IO.InfineonNLM
{
    public class InfineonParameterLoader : IInfineonParameterLoader
    {
        private readonly InfineonNLMNFCMapper infineonMapper = new(new InfineonCLOByteCalculator(new InfineonReferencePointCalculator(), new AllCloRefPointSerializer(new InfineonClo4RefPointSerializer())));

        public void LoadAllParametersInfineon(src.Driver.Config.IInstanceConfig instanceConfig, INFCBuffer buffer, IEnumerable<string> groupsToRead, IImmutableDictionary<string, FeatureGroup> featureGroups, bool read_smart_data)
        {
            List<string> parameterPaths = [];
            foreach(string groupName in groupsToRead)
            {
                FeatureGroup fg = featureGroups[groupName];
                if(fg.Type == FeatureGroup.GroupType.Regular)
                {
                    foreach (src.Driver.Features.Parameter p in fg.Parameters)
                    {
                        // Keeping ids unique matters because the mapper's Read adds each requested
                        // id to a dictionary and would throw on a repeat.
                        if (!parameterPaths.Contains(p.Id))
                        {
                            parameterPaths.Add(p.Id);
                        }
                    }
                }
                else if(read_smart_data && (fg.Type == FeatureGroup.GroupType.SmartData))
                {
                    // Groups of type RegularDisplayedInSmartData are never read here.
                    foreach(SmartParameter p in featureGroups[groupName].SmartParameters)
                    {
                        if(!parameterPaths.Contains(p.Id))
                        {
                            parameterPaths.Add(p.Id);
                        }
                    }
                }
            }
            Dictionary<string, object> all_params = infineonMapper.Read(buffer, parameterPaths);
            foreach (KeyValuePair<string, object> p in all_params)
            {
                // Null marks an id the mapper does not decode, so the configuration keeps its
                // previous value for that id.
                if (p.Value != null)
                {
                    instanceConfig.SetValue(p.Key, p.Value);
                }
            }
        }
    }
}
