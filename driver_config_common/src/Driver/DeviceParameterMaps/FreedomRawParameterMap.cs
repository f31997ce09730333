/*
 * Describes the JSON shape of a versioned parameter map, holding a major and minor number and an
 * array of named parameters, each with an id, a length and a memory address. Newtonsoft.Json reads
 * it into these classes, using the "Len" and "Addr" keys for length and address.
 */
using Newtonsoft.Json;
using System;

namespace driver_config_common.src.Driver.DeviceParameterMaps
{
    public class FreedomRawParameterMap
    {
        [JsonProperty("MajorVersion")]
        public long MajorVersion { get; set; }

        [JsonProperty("MinorVersion")]
        public long MinorVersion { get; set; }

        [JsonProperty("Parameters")]
        public FreedomRawParameter[] Parameters { get; set; }

        /// <summary>
        /// A JSON null literal yields null rather than an empty map.
        /// </summary>
        public static FreedomRawParameterMap FromJson(string json)
        {
            return JsonConvert.DeserializeObject<FreedomRawParameterMap>(json, Converter.Settings);
        }
    }

    public class FreedomRawParameter
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Len")]
        public long Length { get; set; }

        [JsonProperty("Addr")]
        public long MemoryAddress { get; set; }
    }
}
