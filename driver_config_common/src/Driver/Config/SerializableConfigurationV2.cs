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
    public class SerializableConfigurationV2   {
        [JsonProperty("gtin", Required = Required.Always)]
        public string Gtin { get; set; }

        [JsonProperty("swVersion", Required = Required.AllowNull)]
        public string SwVersion { get; set; }

        /// <summary>
        /// Unlike V1, "formatVersion" must be present here.
        /// </summary>
        [JsonProperty("formatVersion", Required = Required.Always)]
        public int FormatVersion { get; set; }

        /// <summary>
        /// Values are grouped by driver mode, then group instance, then parameter id. JSON object
        /// keys are strings, so the first two key types must convert to and from strings.
        /// </summary>
        [JsonProperty("parameters", Required = Required.Always)]
        public Dictionary<DriverMode, Dictionary<GroupInstance, Dictionary<string, Object>>> Parameters { get; set; }
    }
}
