/*
 * Tries candidate parameter names in the given order and returns the first one present in the map,
 * so earlier names take priority. For example, with ids ["a", "b"] where both exist, the parameter
 * named "a" is returned.
 */
using driver_config_common.src.Driver.DeviceParameterMaps;
using System;
using System.Collections.Generic;
using System.Linq;

namespace driver_config_common.src.Driver.IO
{
    public class MultipleOptionParameterFinder
    {
        private readonly MappedParameterFinder inner_finder;

        public MultipleOptionParameterFinder(MappedParameterFinder inner_finder_)
        {
            inner_finder = inner_finder_;
        }
        public ParameterMap.Parameter FindMappedParameter(IEnumerable<string> parameter_map_ids)
        {
            ParameterMap.Parameter found_parameter = null;
            foreach (string map_id in parameter_map_ids)
            {
                found_parameter = inner_finder.FindMapParameterByName(map_id);
                if (found_parameter != null)
                {
                    break;
                }
            }
            if (found_parameter == null)
            {
                // The message lists every name when several were tried. An empty id list reaches
                // First in the else branch, which throws InvalidOperationException instead of
                // ArgumentException.
                if (parameter_map_ids.Count() > 1)
                {
                    throw new ArgumentException(string.Format("None of the variable names '{0}' exist in the parameter map in use", string.Join(", ", parameter_map_ids)));
                }
                else
                {
                    throw new ArgumentException(string.Format("Variable name {0} doesn't exist in the parameter map in use", parameter_map_ids.First()));
                }
            }

            return found_parameter;
        }
    }
}
