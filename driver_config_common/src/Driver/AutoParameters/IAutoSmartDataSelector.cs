using System.Collections.Generic;
using driver_config_common.src.Driver.DeviceParameterMaps;
using Newtonsoft.Json.Linq;

namespace driver_config_common.src.Driver.AutoParameters
{
    public interface IAutoSmartDataSelector
    {
        /// <summary>
        /// Picks parameter groups from the map; with for_nfc set, only EEPROM parameters are
        /// taken.
        /// </summary>
        List<IBasedOnParameterIds> Select(IEnumerable<ParameterMap.Parameter> map_params, bool for_nfc);
    }

    public interface IBasedOnParameterIds
    {
        string[] PmIds { get; set; }
        JToken[] ReadOperations { get; set; }
        JToken[] WriteOperations { get; set; }
    }
}
