/*
 * Holds the raw JSON script arrays of a feature group, each item kept as an unparsed JToken, and
 * derives from which arrays are present whether the group offers DALI access, NFC access or
 * neither.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace driver_config_common.src.Driver.Features
{
    public class FeatureGroupRawScripts
    {
        /// <summary>
        /// Each key may be left out, but an explicit null fails deserialization; a null array is
        /// omitted when serializing.
        /// </summary>
        [JsonProperty("read", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public JToken[] Read { get; set; }

        [JsonProperty("write", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public JToken[] Write { get; set; }

        [JsonProperty("read_nfc", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public JToken[] ReadNFC { get; set; }

        [JsonProperty("write_nfc", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public JToken[] WriteNFC { get; set; }

        [JsonProperty("load_finalize", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public JToken[] LoadFinalize { get; set; }

        /// <summary>
        /// Each flag needs both its read and its write array; a lone read or write leaves it false.
        /// </summary>
        public bool HasNFC => ReadNFC != null && WriteNFC != null;
        public bool HasDali => Read != null && Write != null;
        /// <summary>
        /// A group with only load_finalize scripts is not empty.
        /// </summary>
        public bool IsEmpty => !HasNFC && !HasDali && LoadFinalize == null;
    }
}
