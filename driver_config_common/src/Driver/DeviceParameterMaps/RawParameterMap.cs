/*
 * Defines the JSON model of a legacy parameter map, along with shared Newtonsoft.Json settings
 * that are also used to read Unified default arrays.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace driver_config_common.src.Driver.DeviceParameterMaps
{
    public class RawParameterMap
    {
        /// <summary>
        /// Required.Always makes deserialization throw when this property is missing or null, which
        /// also holds for MinorVersion and Parameters.
        /// </summary>
        [JsonProperty("MajorVersion", Required = Required.Always)]
        public long MajorVersion { get; set; }

        [JsonProperty("MinorVersion", Required = Required.Always)]
        public long MinorVersion { get; set; } 

        [JsonProperty("Parameters", Required = Required.Always)]
        public RawParameter[] Parameters { get; set; }
        public static RawParameterMap FromJson(string json) => JsonConvert.DeserializeObject<RawParameterMap>(json, Converter.Settings);
    }

    public class RawParameter
    {
        [JsonProperty("Name", Required = Required.Always)]
        public string Name { get; set; }
        
        /// <summary>
        /// DisallowNull combined with Ignore lets this field be absent, leaving it null, but an
        /// explicit null in the JSON throws; the DALI fields behave the same way.
        /// </summary>
        [JsonProperty("MemoryAddress", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public long? MemoryAddress { get; set; }

        [JsonProperty("DaliBank", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public long? DaliBank { get; set; }

        [JsonProperty("DaliAddress", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public long? DaliAddress { get; set; }
    }
    public static class Serialize
    {
        public static string ToJson(this RawParameterMap self) => JsonConvert.SerializeObject(self, Converter.Settings);
    }
}

namespace driver_config_common.src.Driver.DeviceParameterMaps
{
    internal static class Converter
    {
        public static readonly JsonSerializerSettings Settings;

        static Converter()
        {
            // Metadata properties such as $type are not interpreted, and date-like strings are not
            // converted to DateTime, so string values reach the model unchanged.
            Settings = new JsonSerializerSettings
            {
                MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
                DateParseHandling = DateParseHandling.None,
                Converters =
                {
                    new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
                },
            };
        }
    }
}
