/*
 * Describes a feature group deserialized from JSON with Newtonsoft.Json. A name, a type and
 * scripts must always be present. The parameter lists, description, row count and links may be
 * left out, which leaves them at their defaults. The type travels as its enum name rather than its
 * number. FromJson is the entry point and applies the parameter maps' shared serializer settings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace driver_config_common.src.Driver.Features
{
    public class FeatureGroup
    {
        [JsonProperty("name", Required = Required.Always)]
        public string Name {get; set; } = string.Empty;
        /// <summary>
        /// The Infineon uploader writes only Regular groups. The loader reads Regular groups, and
        /// reads SmartData groups only on request, so RegularDisplayedInSmartData is skipped by
        /// both.
        /// </summary>
        public enum GroupType
        {
            Regular = 0,
            RegularDisplayedInSmartData = 1,
            SmartData = 2
        }

        [JsonProperty("type", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public GroupType Type {get;set;}

        /// <summary>
        /// The key may be omitted, which leaves the default 0.
        /// </summary>
        [JsonProperty("rowCount", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public uint RowCount { get; set; }

        /// <summary>
        /// Stays null when the key is absent. The Infineon loader and uploader enumerate it
        /// directly for Regular groups.
        /// </summary>
        [JsonProperty("parameters", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Parameter[] Parameters { get; set; }
        [JsonProperty("description", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public ParameterGroupDescription Description { get; set; }
        
        [JsonProperty("parameters_smart", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public SmartParameter[] SmartParameters { get; set; }
        
        [JsonProperty("scripts", Required = Required.Always)]
        public FeatureGroupRawScripts Scripts { get; set; }

        [JsonProperty("test_configurations", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public TestConfigurations TestConfigurations { get; set; }

        /// <summary>
        /// Required.Default lets this key be absent or null.
        /// </summary>
        [JsonProperty("intra_group_parameter_links", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ParameterLinks IntraGroupParameterLinks { get; set; }

        /// <summary>
        /// Uses the shared serializer settings of the parameter maps. The result is null for a
        /// JSON null literal.
        /// </summary>
        public static FeatureGroup FromJson(string json) => JsonConvert.DeserializeObject<FeatureGroup>(json, driver_config_common.src.Driver.DeviceParameterMaps.Converter.Settings);
    }
}
