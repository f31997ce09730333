/*
 * Defines JSON-bound descriptions of a statistics parameter: the parameter-map ids it needs, raw
 * read and write operations, an axis label, numeric edges and the ids of its counts. An optional
 * extra bin adds its own label and id. Newtonsoft.Json enforces that every key except extraBin is
 * present.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace driver_config_common.src.Driver.AutoParameters
{
    public class StatisticsParameter : IBasedOnParameterIds
    {
        [JsonProperty("pm_ids", Required = Required.Always)]
        public string[] PmIds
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

        [JsonProperty("x_label", Required = Required.Always)]
        public string XLabel
        {
            get; set;
        }

        /// <summary>
        /// Uses the camelCase key "extraBin"; it may be absent but not null, and a null value is
        /// omitted on output.
        /// </summary>
        [JsonProperty("extraBin", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public ExtraBin ExtraBin { get; set; }

        /// <summary>
        /// Nothing here checks that Edges and CountIds have matching lengths or that the edges are
        /// ordered.
        /// </summary>
        [JsonProperty("edges", Required = Required.Always)]
        public double[] Edges
        {
            get; set;
        }

        [JsonProperty("count_ids", Required = Required.Always)]
        public string[] CountIds
        {
            get; set;
        }
    }

    public class ExtraBin
    {
        [JsonProperty("label", Required = Required.Always)]
        public string Label
        {
            get; set;
        }

        [JsonProperty("id", Required = Required.Always)]
        public string Id
        {
            get; set;
        }
    }
}
