/*
 * Describes a smart-data parameter read from JSON with Newtonsoft.Json. Every mapped property
 * except edit_settings is Required.Always, so a missing key makes deserialization fail. Read and
 * write operations are kept as raw JToken arrays for later interpretation.
 */
using driver_config_common.src.Driver.Features;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace driver_config_common.src.Driver.AutoParameters
{
    public class AutoSmartDataParameter : ISmartParameter, IBasedOnParameterIds
    {
        [JsonProperty("id", Required = Required.Always)]
        public string Id
        {
            get; set;
        }

        [JsonProperty("pm_ids", Required = Required.Always)]
        public string[] PmIds
        {
            get; set;
        }

        [JsonProperty("label", Required = Required.Always)]
        public string Label
        {
            get; set;
        }

        [JsonProperty("unit", Required = Required.Always)]
        public string Unit
        {
            get; set;
        }

        /// <summary>
        /// No name is given, so the JSON key is the property name "Type", and the enum is read from
        /// and written as its member name.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public SmartParameter.ValueType Type
        {
            get; set;
        }

        [JsonProperty("is_resettable", Required = Required.Always)]
        public bool IsResettable
        {
            get; set;
        }

        /// <summary>
        /// Mask has no JSON mapping; it always reads as null and discards any assignment.
        /// </summary>
        public long? Mask
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// edit_settings may be left out of the JSON, but an explicit null is rejected; when
        /// serializing, a null value is omitted.
        /// </summary>
        [JsonProperty("edit_settings", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public SmartParameterEditSettingsType EditSettings
        {
            get; set;
        }

        [JsonProperty("read_operations", Required = Required.Always)]
        public JToken[] ReadOperations
        {
            get; set;
        }

        [JsonProperty("write_operations", Required = Required.Always)]
        public JToken[] WriteOperations
        {
            get; set;
        }
    }
}
