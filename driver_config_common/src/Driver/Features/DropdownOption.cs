/*
 * Holds one dropdown choice read from JSON, a decimal id and a numeric value.
 */
using Newtonsoft.Json;

namespace driver_config_common.src.Driver.Features
{
    public class DropdownOption
    {
        [JsonProperty("decimal_id", NullValueHandling = NullValueHandling.Ignore)]
        public double DecimalId { get; set; }
        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public long Value { get; set; }
        /// <summary>
        /// Formats the double with the current culture, so 1.5 may print as 1,5.
        /// </summary>
        public override string ToString()
        {
            return DecimalId.ToString();
        }
    }
}
