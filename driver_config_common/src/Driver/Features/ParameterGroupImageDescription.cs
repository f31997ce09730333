/*
 * Gives an image path and maximum width. Deserialization fails if either key is missing, and
 * max_width must fit in a ushort.
 */
using Newtonsoft.Json;

namespace driver_config_common.src.Driver.Features
{
    public class ParameterGroupImageDescription
    {
        [JsonProperty("path", Required = Required.Always)]
        public string Path { get; set; }
        [JsonProperty("max_width", Required = Required.Always)]
        public ushort MaxWidth { get; set; }
    }
}
