/*
 * JSON-mapped pair of string-keyed value maps; key "a" must be present, while key "b" may be
 * absent but not null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace driver_config_common.src.Driver.Features
{
    public class TestConfigurations
    {
        [JsonProperty("a", Required = Required.Always)]
        public Dictionary<string, Object> A { get; set; }

        [JsonProperty("b", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, Object> B { get; set; }
    }
}
