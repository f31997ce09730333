/*
 * Declares two plain enums, MemoryMapVendor and ParameterAccessibility. Their members have no
 * explicit values, so they are numbered from zero in declaration order, and reordering them
 * changes any stored numbers.
 */
using System.Runtime.CompilerServices;
using driver_config_common.src.CommandLine;
using driver_config_common.src.Driver.DeviceParameterMaps;
using driver_config_common.src.Driver.Features;
using driver_config_common.src.Driver.ParameterMaps;
using driver_config_common.src.DriverInterfaces.DALI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using NLog;

namespace driver_config_common.src.Driver
{
    public enum MemoryMapVendor
    {
        Elvotra,
        InfineonNLM
    }

    public enum ParameterAccessibility
    {
        AllParametersAccessible,
        DualChannel,
        TunableWhite
    }
}
