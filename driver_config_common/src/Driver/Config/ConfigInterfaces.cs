using System.Collections.Generic;
using driver_config_common.src.Driver.IO;
using driver_config_common.src.Driver.Parameters;
using static driver_config_common.IFileNames;

namespace driver_config_common.src.Driver.Config
{
    public enum ConfigurationLoadError { FileNotFound, IllegalFile };

    /// <summary>
    /// Loads per-mode, per-instance configuration.
    /// </summary>
    public interface IMainConfigLoader
    {
        /// <summary>
        /// should not change state of the loader
        /// </summary>
        Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> LoadConfigFromFile(Configuration config, Dictionary<DriverMode, Dictionary<GroupInstance, InstanceDescription>> modeDescriptions, bool with_common_post_read_calculate);
    }

    /// <summary>
    /// Compares configuration read from the driver against the reference for the modes listed. Ids
    /// in readValueIsAlwaysCorrect are accepted as read.
    /// </summary>
    public interface IConfigurationVerifier
    {
        /// <summary>
        /// states whether this thing succesfully pulled all data from driver as expected or not
        /// isCorrupt means that there may be data in config_from_driver, which was not possible to read from driver
        /// </summary>
        (bool isVerified, bool isCorrupt) DoVerifyOf(Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> reference, IEnumerable<DriverMode> modes_to_verify, Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> driver_config, DriverMode current_driver_mode, string[] readValueIsAlwaysCorrect);
    }

    public interface IDeviceConfigurationComparer
    {
        /// <summary>
        /// Compares flat key-value maps; ids in read_is_correct_var_ids are taken as read rather
        /// than compared.
        /// </summary>
        DeviceConfigurationComparer.Result Compare(Dictionary<string, object> reference, Dictionary<string, object> current, IEnumerable<string> read_is_correct_var_ids);
    }

    public interface IDynamicVariables
    {
        object GetValue(object key, bool isDynamicVariable = false);
        object GetValueNoThrow(object key, bool isDynamicVariable = false);
        bool GetBoolValue(object key, bool isDynamicVariable = false);
        byte GetByteValue(object key, bool isDynamicVariable = false);
        /// <summary>
        /// Returns a nullable byte; what null means is left to the implementation.
        /// </summary>
        byte? SetValue(string key, object value, bool isNative = false);
    }

    /// <summary>
    /// A key-value configuration for one instance, with typed getters and setters that can
    /// propagate changes to dependent variables.
    /// </summary>
    public interface IInstanceConfig : IEnumerable<KeyValuePair<string, object>>, IDynamicVariables
    {
        void Reset();

        ushort GetUInt16Value(object key, bool isDynamicVariable = false);
        long GetLongValue(object key, bool isDynamicVariable = false);

        void RemoveKey(string key);

        /// <summary>
        /// Sets the value of key.
        /// </summary>
        IDictionary<string, object> SetValueWithVariableMod(ParameterLinkParser variableModifierParser, string key, object value, bool isNative = false);

        /// <summary>
        /// Sets the value of key, and all variables affected by it.
        /// </summary>
        Dictionary<string, object> SetValueWithVariableModRecursive(ParameterLinkParser variableModifierParser, string key, object value, bool isNative = false);

        bool ResetDynamicVariablesValue(string key);

        Dictionary<string, object> AsDictionary { get; }
    }
}
