/*
 * Builds a new ParameterMap of the same map type that holds only the parameters whose DaliInstance
 * equals the given group instance.
 */
using driver_config_common.src.Driver.DeviceParameterMaps;
using System.Collections.Generic;
using System.Linq;

namespace driver_config_common.src.Driver.IO
{
    public class ParameterMapFilter
    {
        public ParameterMap GetMapForGroupInstance(GroupInstance instance, ParameterMap map_in)
        {
            IEnumerable<ParameterMap.Parameter> new_params = map_in.Parameters.Where(a => a.DaliInstance == instance);
            return new ParameterMap(map_in.MapType, new_params);
        }
    }
}
