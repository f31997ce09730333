/*
 * Finds the driver's active mode. Without multi-mode bootstrap info the mode is Default. Otherwise
 * a value read from the Default mode's config for the bootstrap's instance is turned into an int
 * and looked up in the bootstrap's mode map.
 */
using System.Collections.Generic;
using driver_config_common.src.Driver.Config;

namespace driver_config_common.src.Driver
{
    public class DriverModeFinder
    {
        public DriverMode GetDriverMode(MultiModeBootstrapInfo multi_mode_info, Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> config)
        {
            if (multi_mode_info == null)
            {
                return DriverMode.Default;
            }
            else
            {
                // The dictionary indexers throw KeyNotFoundException if config has no Default
                // entry or no entry for this instance.
                var def = config[DriverMode.Default][multi_mode_info.Instance];
                var key = multi_mode_info.CompareId;
                int cmp = System.Convert.ToInt32(def.GetValue(key, true));
                return multi_mode_info.ModeMap[cmp];
            }
        }
    }
}
