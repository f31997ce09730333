/*
 * Declares the driver modes and configuration group instances. Both enums are serialized by
 * StringEnumConverter as member names, so renaming a member changes the JSON.
 */
using driver_config_common.src.Driver.Features;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace driver_config_common.src.Driver
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DriverMode
    {
        Default,
        DualChannel,
        TunableWhite
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum GroupInstance
    {
        Instance1,
        Instance2,
        Shared,
        /// <summary>
        /// Declared last, so its numeric value is 3 even though its name sorts first. JSON uses the
        /// name, not the number.
        /// </summary>
        Instance0
    }
}
