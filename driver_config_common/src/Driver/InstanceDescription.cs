/*
 * JSON-mapped description of an instance: the groups it contains, plus optional default-value
 * overrides, constants and links between parameters of different groups.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace driver_config_common.src.Driver
{
    public class InstanceDescription
    {
        [JsonProperty("groups", Required = Required.Always)]
        public List<string> Groups { get; set; }

        /// <summary>
        /// DisallowNull makes deserialization fail on an explicit null, while an absent key leaves
        /// the property null. Groups must always be present and non-null.
        /// </summary>
        [JsonProperty("overrideDefaultValues", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, object> OverrideDefaultValues { get; set; }

        [JsonProperty("constants", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, object> Constants { get; set; }

        [JsonProperty("interGroupParamLinks", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public ParameterLinks InterGroupParameterLinks { get; set; }
    }
}
