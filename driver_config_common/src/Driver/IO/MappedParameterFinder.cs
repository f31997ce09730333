/*
 * Looks up a map parameter by exact, case-sensitive name, returning the first match in map order
 * or null when none exists. A null map is rejected at construction with InvalidOperationException,
 * so lookups never run against a missing map.
 */
using System;
using System.Linq;
using NLog;
using driver_config_common.src.DriverInterfaces.NFC;
using driver_config_common.src.Driver.DeviceParameterMaps;
using driver_config_common.src.DriverInterfaces;
using driver_config_common.src.DriverInterfaces.DALI;

namespace driver_config_common.src.Driver.IO
{
    public class MappedParameterFinder
    {
        private readonly ParameterMap map;

        public MappedParameterFinder(ParameterMap map_)
        {
            if (map_ == null)
            {
                throw new System.InvalidOperationException("MappedParameterFinder constructedwith no parameter map");
            }

            map = map_;
        }

        public ParameterMap.Parameter FindMapParameterByName(String name)
        {
            var parameters = map.Parameters.Where(param => param.Name == name);
            if (parameters.Count() == 0)
            {
                return null;
            }
            return parameters.First();
        }


    }
}
