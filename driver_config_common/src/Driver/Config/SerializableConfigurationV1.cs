using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace driver_config_common.src.Driver.Config
{
    /// <summary>
    /// This class is only used for serialization. It must not contain any additional properties or methods.
    /// For internal use see class <see cref="Configuration"/>
    /// </summary>
    public class SerializableConfigurationV1
    {
        [JsonProperty("gtin", Required = Required.Always)]
        public string Gtin { get; set; }

        /// <summary>
        /// "swVersion" must appear in the file but may be null.
        /// </summary>
        [JsonProperty("swVersion", Required = Required.AllowNull)]
        public string SwVersion { get; set; }

        /// <summary>
        /// Plain int: a file without "formatVersion" reads as 0, and the value is always written.
        /// </summary>
        [JsonProperty("formatVersion", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int FormatVersion { get; set; }

        [JsonProperty("parameters", Required = Required.Always)]
        public Dictionary<string, Object> Parameters { get; set; }
    }
}
