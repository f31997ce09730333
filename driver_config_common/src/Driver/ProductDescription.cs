/*
 * Defines the JSON model of a product description and its nested settings, read with
 * Newtonsoft.Json. Required.Always marks keys that must be present with a non-null value.
 * Required.AllowNull marks keys that must be present but may be null, so a missing key makes
 * deserialization fail either way. ModeDescriptions maps each driver mode to per-instance
 * descriptions. The remaining blocks carry memory map, transfer, memory, feature group, bootstrap
 * and cross-instance settings.
 */
using driver_config_common.src.Driver.ParameterMaps;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace driver_config_common.src.Driver
{
    public class ProductDescription
    {
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        /// <summary>
        /// ProductDescriptionProvider compares this string exactly against the version chosen from
        /// the listed descriptions.
        /// </summary>
        [JsonProperty("swVersion", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public string SoftwareVersion { get; set; }

        // NOT OPTIONAL
        [JsonProperty("productRevision", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public string ProductRevision { get; set; }
        [JsonProperty("funcbyte", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public byte Funcbyte { get; set; }

        /// <summary>
        /// The key is required, so the true initializer only applies to objects built in code.
        /// </summary>
        [JsonProperty("create_candidate", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public bool CreateCandidate { get; set; } = true;

        // <driver mode, < group instance: instance_description>>
        [JsonProperty("modeDescriptions", Required = Required.Always)]
        public Dictionary<DriverMode, Dictionary<GroupInstance, InstanceDescription>> ModeDescriptions { get; set; }




        // PROPERTIES NEW GENERATION

        [JsonProperty("paramMemMapInfo", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public ParameterMemoryMapInformation ParamMemMapInformation { get; set; }

        /// <summary>
        /// Groups the upload timing and the verification overrides that apply when writing to the
        /// device.
        /// </summary>
        [JsonProperty("transferSettings", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public TransferSettings TransferSettings { get; set; }

        [JsonProperty("memoryInformation", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public MemoryInformation MemoryInformation { get; set; }

        [JsonProperty("group_configuration", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public FeatureGroupConfiguration FeatureGroupConfiguration { get; set; }

        [JsonProperty("multiModeBootstrapInfo", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public MultiModeBootstrapInfo MultiModeBootstrapInfo { get; set; }

        [JsonProperty("inter_instance_dependencies", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public InterInstanceDependencies InterInstanceDependencies { get; set; }



        // HELPER PROPERTIES
        public bool HasExtendedSwVersion
        {
            get
            {
                // A null MemoryInformation or a null extended_version both count as extended. Only
                // an explicit false turns it off.
                return MemoryInformation?.ExtendedVersion ?? true;
            }
        }

    }

    /// <summary>
    /// Names a target mode, instance and group id together with the mode and instance it is linked
    /// to. All five keys must be present and non-null.
    /// </summary>
    public class OverrideLinkedInstance
    {
        [JsonProperty("targetMode", Required = Required.Always)]
        public DriverMode TargetMode { get; set; }

        [JsonProperty("targetInstance", Required = Required.Always)]
        public GroupInstance TargetInstance { get; set; }

        [JsonProperty("targetGroupId", Required = Required.Always)]
        public string TargetGroupId { get; set; }

        [JsonProperty("withMode", Required = Required.Always)]
        public DriverMode WithMode { get; set; }

        [JsonProperty("withInstance", Required = Required.Always)]
        public GroupInstance WithInstance { get; set; }
    }

    /// <summary>
    /// Holds a single override link. Once the enclosing object exists in the JSON, that link is
    /// mandatory.
    /// </summary>
    public class InterInstanceDependencies
    {
        [JsonProperty("overrideLinkedInstance", Required = Required.Always)]
        public OverrideLinkedInstance OverrideLinkedInstance { get; set; }
    }

    /// <summary>
    /// Carries a group name, a compare id, an instance and a table from integer values to driver
    /// modes.
    /// </summary>
    public class MultiModeBootstrapInfo
    {
        [JsonProperty("groupToRead", Required = Required.Always)]
        public string GroupToRead { get; set; }

        [JsonProperty("compareId", Required = Required.Always)]
        public string CompareId { get; set; }

        /// <summary>
        /// The key must appear, so the Shared default only holds for objects built in code.
        /// </summary>
        [JsonProperty("instance", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public GroupInstance Instance { get; set; } = GroupInstance.Shared;

        /// <summary>
        /// JSON object keys are strings, so Newtonsoft parses each key as an int; a key such as "1"
        /// works and "a" fails.
        /// </summary>
        [JsonProperty("modeMap", Required = Required.Always)]
        public Dictionary<int, DriverMode> ModeMap { get; set; }
    }

    /// <summary>
    /// Both fields are nullable, so a description can name a vendor without a structure id, or the
    /// reverse.
    /// </summary>
    public class ParameterMemoryMapInformation
    {
        /// <summary>
        /// Read by enum member name rather than by number.
        /// </summary>
        [JsonProperty("memMapVendor", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public MemoryMapVendor? MemMapVendor { get; set; }

        [JsonProperty("memMapStructureId", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public int? MemoryMapStructureId { get; set; }

        /// <summary>
        /// Both fields are nullable value types, so the copy shares no state with the original.
        /// </summary>
        internal ParameterMemoryMapInformation GetCopy()
        {
            return new ParameterMemoryMapInformation()
            {
                MemMapVendor = this.MemMapVendor,
                MemoryMapStructureId = this.MemoryMapStructureId
            };
        }
    }

    public class FeatureGroupConfiguration
    {
        [JsonProperty("InternalThermalProtectionConfig", Required = Required.Always)]
        public InternalThermalProtectionConfig InternalThermalProtectionConfig { get; set; }
    }

    public class InternalThermalProtectionConfig
    {
        /// <summary>
        /// The JSON key keeps its underscore spelling, which differs from the C# name.
        /// </summary>
        [JsonProperty("Enforce_DeratingTemp_ShutdownTemp_5deg_diff", Required = Required.Always)]
        public bool EnforceDeratingTempShutdownTemp5degreeDiff { get; set; }
    }

    public class TransferSettings
    {
        [JsonProperty("upload", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public UploadSettings Upload { get; set; }

        [JsonProperty("verification", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public VerificationModifier Verification { get; set; }
    }

    public class UploadSettings
    {
        [JsonProperty("timing", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public TimingSettings Timing { get; set; }
    }

    /// <summary>
    /// Unlike its parents, this key is required and non-null once an upload timing object is
    /// present.
    /// </summary>
    public class TimingSettings
    {
        [JsonProperty("delayBeforeVerify", Required = Required.Always)]
        public long DelayBeforeVerify { get; set; }
    }

    public class MemoryInformation
    {
        [JsonProperty("extended_version", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public bool? ExtendedVersion { get; set; }

        /// <summary>
        /// Nullable long, so the key must appear but may carry null when no default structure is
        /// set.
        /// </summary>
        [JsonProperty("default_uni_map_structure", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public long? DefaultUniMapStructure { get; set; }
    }

    /// <summary>
    /// Holds a variable name, an optional expected integer, and two lists of names for the equal
    /// and unequal outcomes.
    /// </summary>
    public class RestrictFeatureGroupVisibility
    {
        [JsonProperty("variableToCheckEquality", Required = Required.Always)]
        public string VariableToCheckEquality { get; set; }

        [JsonProperty("expectedIntegerValue", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public long? ExpectedIntegerValue { get; set; }

        [JsonProperty("if_true", Required = Required.Always)]
        public string[] IfTrue { get; set; }

        [JsonProperty("if_false", Required = Required.Always)]
        public string[] IfFalse { get; set; }
    }

    public class VerificationModifier
    {
        /// <summary>
        /// No Required level is set, so unlike its siblings this key may be omitted and the array
        /// then stays null.
        /// </summary>
        [JsonProperty("readValueIsAlwaysCorrect", NullValueHandling = NullValueHandling.Include)]
        public string[] ReadValueIsAlwaysCorrect { get; set; }
    }
}
