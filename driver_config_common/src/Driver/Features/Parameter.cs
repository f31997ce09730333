/*
 * Describes, as JSON-mapped classes, one configurable parameter and its optional settings for
 * bool, table, dropdown and child-parameter handling. Deserialization through Newtonsoft.Json
 * rejects input that lacks id, label, type or position. Every other key may be absent, but where
 * it is present it must not be null. Unset nullable members stay null and are left out when
 * serializing, so absent optional keys are not written back.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace driver_config_common.src.Driver.Features
{
    public class Parameter
    {
        [JsonProperty("id", Required = Required.Always)]
        public string Id { get; set; }

        [JsonProperty("label", Required = Required.Always)]
        public string Label { get; set; }

        [JsonProperty("tooltip", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Tooltip { get; set; }

        [JsonProperty("type", Required = Required.Always)]
        public string Type { get; set; }

        [JsonProperty("position", Required = Required.Always)]
        public long[] Position { get; set; }

        /// <summary>
        /// Min and Max are nullable, so a missing bound stays distinguishable from a bound of zero.
        /// </summary>
        [JsonProperty("min", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public long? Min { get; set; }

        [JsonProperty("max", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public long? Max { get; set; }

        [JsonProperty("minId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string MinId { get; set; }

        [JsonProperty("maxId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string MaxId { get; set; }

        [JsonProperty("length", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int? Length { get; set; }

        [JsonProperty("maxdigit", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int? Maxdigit { get; set; }

        [JsonProperty("readonly", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Readonly { get; set; }

        [JsonProperty("converter", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Converter { get; set; }

        [JsonProperty("allowZero", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool? AllowZero { get; set; }

        [JsonProperty("shortLabel", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string ShortLabel { get; set; }

        /// <summary>
        /// Each child names another parameter by id, with an optional flag to reverse how it is
        /// enabled.
        /// </summary>
        [JsonProperty("children", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public ChildParameterOpts[] Children { get; set; }

        [JsonProperty("overrideValue", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public long? OverrideValue { get; set; }

        /// <summary>
        /// DefaultValue is held as a string whatever the parameter type, unlike OverrideValue,
        /// which is a long.
        /// </summary>
        [JsonProperty("defaultValue", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Property only used for UI, value is "false" per default
        /// </summary>
        [JsonProperty("collapsed", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool Collapsed { get; set; } = false;

        [JsonProperty("dropdown_options", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public List<DropdownOption> DropdownOptions { get; set; }

        [JsonProperty("bool_parameter_settings", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public BoolParameterSettings BoolParameterSettings { get; set; }

        [JsonProperty("table_parameter_settings", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public TableParameterSettings TableParameterSettings { get; set; }

        [JsonProperty("mask", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public long? Mask { get; set; }
    }

    /// <summary>
    /// Both keys must be present whenever a table_parameter_settings object appears.
    /// </summary>
    public class TableParameterSettings
    {
        [JsonProperty("table_id", Required = Required.Always)]
        public string TableId { get; set; }

        [JsonProperty("in_table_index", Required = Required.Always)]
        public uint InTableIndex { get; set; }
    }

    /// <summary>
    /// Both flags are nullable, so an absent flag stays null rather than false and is not written
    /// back.
    /// </summary>
    public class BoolParameterSettings
    {
        [JsonProperty("reverse", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Reverse { get; set; }

        [JsonProperty("disallow_uncheck", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool? DisallowUncheck { get; set; }
    }

    public class ChildParameterOpts
    {
        [JsonProperty("id", Required = Required.Always)]
        public string Id { get; set; }

        /// <summary>
        /// Unlike the nullable flags elsewhere, this bool becomes false when the key is absent, and
        /// it is always written when serializing because a bool is never null.
        /// </summary>
        [JsonProperty("reverse_child_enable", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool ReverseChildEnable { get; set; }
    }
}
