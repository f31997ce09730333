/*
 * Answers lookups of script groups and their parameter links by group name. The dictionary handed
 * in at construction is kept by reference, so later changes the caller makes to it are seen here.
 * The multi-name lookup keeps groups whose key is among the names and then filters them by group
 * type according to the selection. The single-name lookup returns a (null, null) pair for an
 * unknown name, which callers must check.
 */
using static driver_config_common.src.Driver.Features.FeatureGroup;
using System;
using System.Collections.Generic;
using System.Linq;

namespace driver_config_common.src.Driver.IO
{
    public class FeaturegroupTransactionInfoStore : IFeaturegroupTransactionInfoStore
    {
        /// <summary>
        /// Pairs a script group with its parameter links and group type; only the constructor
        /// assigns them.
        /// </summary>
        public class FeatureGroupTransactionInfo
        {
            public ScriptGroup ScriptGroup { get; private set; }
            public GroupType GroupType { get; private set; }
            public ParameterLinks ParameterLinks { get; }

            public FeatureGroupTransactionInfo(ScriptGroup sg, ParameterLinks parameterLinks_, GroupType groupType)
            {
                ScriptGroup = sg;
                GroupType = groupType;
                ParameterLinks = parameterLinks_;
            }
        }



        private Dictionary<string, FeatureGroupTransactionInfo> groups_;
        public FeaturegroupTransactionInfoStore( Dictionary<string, FeatureGroupTransactionInfo> groups)
        {
            groups_ = groups;
        }

        /// <summary>
        /// Unknown names are ignored, so an empty list is returned when none match. Only
        /// ScriptGroupSelection.All returns every matching group regardless of type.
        /// </summary>
        public List<(ScriptGroup tx_info, ParameterLinks links)> GetTxInfoMatchingMultipleGroupIdentifiers(IEnumerable<string> groupNames, ScriptGroupSelection selection)
        {
            // Results follow the store's enumeration order, not the order of groupNames, and a
            // name listed twice still yields its group once.
            var matchingKVPs = groups_.Where( a => groupNames.Contains(a.Key));
            var matchGroups = matchingKVPs.Select(a => a.Value).ToList();

            // A selection other than the three handled here leaves the list unfiltered.
            if(selection == ScriptGroupSelection.NoSmartData) {
                matchGroups.RemoveAll(a => a.GroupType == GroupType.SmartData);
            } else if( selection == ScriptGroupSelection.OnlySmartData) {
                matchGroups.RemoveAll(a => a.GroupType != GroupType.SmartData);
            } else if( selection == ScriptGroupSelection.OnlyRegular) {
                matchGroups.RemoveAll(a => a.GroupType != GroupType.Regular);
            }
            var returnItems = matchGroups.Select(a => (a.ScriptGroup, a.ParameterLinks))
                .ToList();

            return returnItems;
        }

        public (ScriptGroup, ParameterLinks) GetTxInfoMatchingSingleGroupIdentifier(string groupName)
        {
            bool found = groups_.TryGetValue(groupName, out var info);

            if( found)
            {
                return (info.ScriptGroup, info.ParameterLinks);
            }

            return (null,null);
        }
    }
}
