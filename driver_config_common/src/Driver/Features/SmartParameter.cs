/*
 * Maps the JSON description of a smart parameter: its identity, label, unit, value type, reset
 * flag, and an optional mask and edit range.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace driver_config_common.src.Driver.Features
{
    public class SmartParameter : ISmartParameter
    {
        /// <summary>
        /// StringEnumConverter reads and writes these members by name, e.g. "VInteger", not by
        /// number.
        /// </summary>
        public enum ValueType
        {
            VDouble,
            VInteger,
            VString,
        };

        [JsonProperty("id", Required = Required.Always)]
        public string Id { get; set; }

        [JsonProperty("label", Required = Required.Always)]
        public string Label { get; set; }

        [JsonProperty("unit", Required = Required.Always)]
        public string Unit { get; set; }

        /// <summary>
        /// Because no name is given, the JSON key is the property name Type.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public ValueType Type { get; set; }

        [JsonProperty("is_resettable", Required = Required.Always)]
        public bool IsResettable { get; set; }

        [JsonProperty("mask", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public long? Mask { get; set;  }

        [JsonProperty("edit_settings", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public SmartParameterEditSettingsType EditSettings { get; set; }
    }

    /// <summary>
    /// When edit_settings is present, both max and min must be given.
    /// </summary>
    public class SmartParameterEditSettingsType
    {
        [JsonProperty("max", Required = Required.Always)]
        public long Max { get; set; }

        [JsonProperty("min", Required = Required.Always)]
        public long Min { get; set; }
    }
}
