/*
 * Declares the contracts used to find script groups, run scripts on parameters, and move whole
 * mode configurations to and from a driver. The upload and download interfaces work on the same
 * per-mode map of group instances to instance configurations, which other code loads from files.
 */
using System;
using System.Collections.Generic;
using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.DeviceParameterMaps;
using driver_config_common.src.Driver.Parameters;
using driver_config_common.src.DriverInterfaces;
using driver_config_common.src.DriverInterfaces.DALI;

namespace driver_config_common.src.Driver.IO
{
    /// <summary>
    /// Which feature groups a script lookup hands back, by group type.
    /// </summary>
    public enum ScriptGroupSelection
    {
        All,
        NoSmartData,
        OnlySmartData,
        OnlyRegular
    }

    public interface IFeaturegroupTransactionInfoStore
    {
        /// <summary>
        /// For several group names at once, returns each matching script group paired with its
        /// parameter links, filtered by group type through selection.
        /// </summary>
        List<(ScriptGroup tx_info, ParameterLinks links)> GetTxInfoMatchingMultipleGroupIdentifiers(IEnumerable<string> groupNames, ScriptGroupSelection selection);
    }

    public interface IParser
    {
        void ParseScripts(IEnumerable<Script> scripts, IInstanceConfig instanceConfig, IMappedParameterOperator mappedParameterOperator,
                          IInternalVariableSelector default_iv_selector, IDaliEndpoint dali_endpoint, ParameterLinkParser vmp);

        void ParseScript(Script script, IInstanceConfig instanceConfig, ParameterLinkParser variableModifierParser);
    }

    /// <summary>
    /// Decides which internal variable ids a script may write.
    /// </summary>
    public interface IInternalVariableSelector
    {
        bool Matches(string id_to_match);
    }

    public interface IMappedParameterOperator
    {
        /// <summary>
        /// The same parameter map ids are used both to read and to write. as_bytes asks for the raw
        /// byte form of the value rather than a converted value.
        /// </summary>
        object Read(IEnumerable<string> parameter_map_ids, bool as_bytes = false);
        void Write(IEnumerable<string> parameter_map_ids, object value, bool as_bytes = false);
    }

    public interface IMappedParameterChangeExecutor
    {
        object ReadMappedParameterValue(ParameterMap.Parameter p, bool as_bytes);
        void WriteMappedParameterValue(ParameterMap.Parameter p, object valueToWrite, bool as_bytes);
    }

    public interface IGroupUploader
    {
        /// <summary>
        /// Uploads the scripted groups of one group instance. skip_nonscripted and groupsEnabled
        /// control the groups that have no scripts.
        /// </summary>
        void UploadGroups(ProductDescription productDescription, IHardwareInterfaces hw, ParameterMap map,
                          IInternalVariableSelector internalVariableSelector, IEnumerable<Script> scripts, bool viaNFC,
                          Dictionary<GroupInstance, IInstanceConfig> mode_config, GroupInstance instance,
                          bool skip_nonscripted, NonScriptedExecutor.GroupsEnabled groupsEnabled);
    }

    public interface IUniversalParameterUploader
    {
        (bool success, IEnumerable<DriverMode> modes) UploadTo(ProductDescription productDescription,
            Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> mainConfig, IHardwareInterfaces hw,
            ParameterAccessibility parameterAccessibility, ParameterMap map,
            IInternalVariableSelector internalVariableSelector = null, bool viaNFC = true);
    }

    public interface IUniversalParameterDownloader
    {
        /// <summary>
        /// Reads back every mode's configuration. buildAutoScriptGroup supplies script groups per
        /// instance, foundIncompatibleConnMode is called back on an incompatible connection mode,
        /// and statistics are read only when asked for.
        /// </summary>
        Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> ReadMainConfig(ProductDescription productDescription,
            IHardwareInterfaces hw, ParameterAccessibility parameterAccessibility, Func<GroupInstance, ScriptGroup> buildAutoScriptGroup,
            bool isInfineon, bool isNFC, ParameterMap map, Action foundIncompatibleConnMode, bool include_stats = false);
    }
}
