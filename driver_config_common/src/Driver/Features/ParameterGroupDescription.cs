/*
 * Holds the optional image, text and tooltip shown for a parameter group. Any of these keys may be
 * omitted from the JSON, which leaves that property null.
 */
using Newtonsoft.Json;

namespace driver_config_common.src.Driver.Features
{
    public class ParameterGroupDescription
    {
        /// <summary>
        /// When present, the image must carry both its path and its maximum width.
        /// </summary>
        [JsonProperty("image", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public ParameterGroupImageDescription Image { get; set; }
        [JsonProperty("text", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Text { get; set; }
        [JsonProperty("tooltip_text", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string TooltipText { get; set; }
    }
}
