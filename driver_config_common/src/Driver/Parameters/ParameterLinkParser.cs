/*
 * Expands one parameter change into the set of dependent parameter values that change with it,
 * according to configured link rules. ParameterLinkParser seeds a result with the changed key and
 * value, then builds a fresh LinkParser for each call, so no link state survives between calls.
 * LinkParser runs its rule parsers in a fixed order: boolean groups first, whose result becomes
 * the cache, then boolean-to-byte, sum, current scaling, power, override, power-on-last-level and
 * callback rules, merging each result into the cache. When a rule needs another parameter's value
 * it calls GetValue, which prefers the cache and falls back to the instance config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.Features;

namespace driver_config_common.src.Driver.Parameters
{
    public class ParameterLinkParser
    {
        private readonly ParameterLinks links;

        public ParameterLinkParser(ParameterLinks link)
        {
            if (link == null)
            {
                throw new ArgumentNullException(nameof(link));
            }

            this.links = link;
        }

        /// <summary>
        /// Returns the dictionary produced by the link parsing, merged with the seeded key and
        /// value pair. The config is only read, through the lookups made inside LinkParser.
        /// </summary>
        public IDictionary<string, object> ParseVariableModifiers(string key, object value, IInstanceConfig config)
        {
            var r = new Dictionary<string, object>() { { key, value } };

            if (this.links != null)
            {
                // A new LinkParser per call keeps its cache scoped to this single change.
                var linkParser = new LinkParser(this.links, config);
                var linkParseResults = linkParser.ParseLinks(key, value);
                MergeDictionaries.Merge(linkParseResults, r);
                return linkParseResults;
            }

            return r;
        }

        /// <summary>
        /// Holds the state for one change. The cache stays null until ParseLinks assigns it, so
        /// GetValue and GetUInt16Value must not be called before that.
        /// </summary>
        private class LinkParser
        {
            private readonly ParameterLinks links;
            private readonly BoolToByteParameterLinkParser b2bParser;
            private readonly IInstanceConfig config;

            private IDictionary<string, object> cache;

            public LinkParser(ParameterLinks l, IInstanceConfig c)
            {
                this.links = l;
                if (this.links.BooleanToByte != null)
                {
                    // The boolean-to-byte parser receives GetValue, so its reads of other ids go
                    // through the same cache. It is left null, and its step skipped, when no
                    // boolean-to-byte links are configured.
                    this.b2bParser = new BoolToByteParameterLinkParser(links.BooleanToByte, this.GetValue);
                }
                this.config = c;
            }

            public IDictionary<string, object> ParseLinks(string key, object value)
            {
                // The boolean group results seed the cache. The order of the merges that follow
                // decides which already computed values the later rules can read through GetValue.
                this.cache = this.ParseBoolLinks(key, value);

                if (this.b2bParser != null)
                {
                    MergeDictionaries.Merge(cache, this.b2bParser.ParseBooleanToByteLinks(key, value));
                }
                MergeDictionaries.Merge(cache, this.ParseSumInteger(key, value));
                MergeDictionaries.Merge(cache, this.ParseMultiChCurrentScaling(key, value));
                MergeDictionaries.Merge(cache, this.ParseMultiChPowerCalculations(key, value));
                MergeDictionaries.Merge(cache, this.ParseOverrideValueLinks(key, value));
                MergeDictionaries.Merge(cache, this.ParsePowerOnLastLevelModifier(key, value));
                MergeDictionaries.Merge(cache, this.ParseCallbacks(key, value));

                return cache;
            }

            private IDictionary<string, object> ParseSumInteger(string key, object value)
            {
                Dictionary<string, object> r = new Dictionary<string, object>();
                var sumLinks = this.links.SumInteger;
                if (sumLinks != null)
                {
                    // The total uses the incoming value for the changed source and the current
                    // value of the other source. For example, SourceId1 changed to 3 while
                    // SourceId2 reads 4 gives IdTotal 7. Both values go through Convert.ToUInt32,
                    // so negative or non-numeric inputs throw.
                    if (sumLinks.SourceId1 == key)
                    {
                        uint primeVal = Convert.ToUInt32(value);
                        uint otherVal = Convert.ToUInt32(this.GetValue(sumLinks.SourceId2));
                        uint val = primeVal + otherVal;
                        r.Add(sumLinks.IdTotal, val);
                    }
                    else if (sumLinks.SourceId2 == key)
                    {
                        uint primeVal = Convert.ToUInt32(value);
                        uint otherVal = Convert.ToUInt32(this.GetValue(sumLinks.SourceId1));
                        uint val = primeVal + otherVal;
                        r.Add(sumLinks.IdTotal, val);
                    }
                }

                return r;
            }

            /// <summary>
            /// Collects fixed values to set when a master id changes. OnChanged entries fire for
            /// any value, OnChecked entries only when the value is the bool true, and OnUnChecked
            /// entries only when it is the bool false. Dictionary.Add throws if two matching
            /// entries set the same id.
            /// </summary>
            private IDictionary<string, object> ParseCallbacks(string key, object value)
            {
                Dictionary<string, object> r = new Dictionary<string, object>();

                var callbacks = this.links.OnChangedCallbacks?.BoolOpts;
                if (callbacks?.OnChanged != null)
                {
                    foreach (var boolOnChanged in callbacks.OnChanged)
                    {
                        if (boolOnChanged.MasterIds.Contains(key))
                        {
                            foreach (var v in boolOnChanged.ToSetOnChange)
                            {
                                r.Add(v.Key, v.Value);
                            }
                        }
                    }
                }

                if (callbacks?.OnChecked != null)
                {
                    foreach (var boolOnChecked in callbacks.OnChecked)
                    {
                        if (boolOnChecked.MasterIds.Contains(key) && value is bool boolValue)
                        {
                            if (boolValue)
                            {
                                foreach (var v in boolOnChecked.ToSetOnChange)
                                {
                                    r.Add(v.Key, v.Value);
                                }
                            }
                        }
                    }
                }

                if (callbacks?.OnUnChecked != null)
                {
                    foreach (var boolOnUnChecked in callbacks.OnUnChecked)
                    {
                        if (boolOnUnChecked.MasterIds.Contains(key) && value is bool boolValue)
                        {
                            if (!boolValue)
                            {
                                foreach (var v in boolOnUnChecked.ToSetOnChange)
                                {
                                    r.Add(v.Key, v.Value);
                                }
                            }
                        }
                    }
                }

                return r;
            }

            private IDictionary<string, object> ParseOverrideValueLinks(string key, object value)
            {
                Dictionary<string, object> r = new Dictionary<string, object>();
                var overrideValueLinks = this.links.OverrideValueLinks;
                if (overrideValueLinks != null)
                {
                    // A link matches when the changed key is either of its two ids. Only the value
                    // of the other id is derived here.
                    foreach (var link in overrideValueLinks.Where((a) => (a.Val1Id == key || a.Val2Id == key)))
                    {
                        var val = Convert.ToUInt32(value);
                        if (key == link.Val1Id)
                        {
                            // Arguments are passed source first. For a Val1 change, Val1's
                            // override and default are compared, and Val2's matching value is
                            // returned for Val2.
                            uint? calculatedVal1Value = this.GetOverrideLinkTargetValue(val, link.Val1OverrideValue, link.Val1DefaultValue, link.Val2OverrideValue, link.Val2DefaultValue);

                            if (calculatedVal1Value != null)
                            {
                                r.Add(link.Val2Id, calculatedVal1Value.Value);
                            }
                        }
                        else if (key == link.Val2Id)
                        {
                            uint? calculatedVal2Value = this.GetOverrideLinkTargetValue(val, link.Val2OverrideValue, link.Val2DefaultValue, link.Val1OverrideValue, link.Val1DefaultValue);

                            if (calculatedVal2Value != null)
                            {
                                r.Add(link.Val1Id, calculatedVal2Value.Value);
                            }
                        }
                    }
                }

                return r;
            }

            /// <summary>
            /// The override is tested before the default, so when the two are equal the override
            /// target wins. For example, source 5 with source override 5 and target override 9
            /// gives 9. A source matching only the default gives the target default, and any other
            /// source value gives null, so nothing is written.
            /// </summary>
            private uint? GetOverrideLinkTargetValue(uint source_value, uint source_overridevalue, uint source_defaultvalue, uint target_overridevalue, uint target_defaultvalue)
            {
                if (source_value == source_overridevalue)
                {
                    return target_overridevalue;
                }
                if (source_value == source_defaultvalue)
                {
                    return target_defaultvalue;
                }

                return null;
            }

            /// <summary>
            /// Returns the value pending in this pass if the cache holds one for the key, otherwise
            /// the value from the instance config.
            /// </summary>
            private object GetValue(string key)
            {
                if (cache.TryGetValue(key, out var v))
                {
                    return v;
                }

                return this.config.GetValue(key, true);
            }

            private ushort GetUInt16Value(string key)
            {
                if (cache.TryGetValue(key, out var v))
                {
                    //This works for bools and for uint16 scale values
                    return Convert.ToUInt16(v);
                }

                return this.config.GetUInt16Value(key, true);
            }

            /// <summary>
            /// Recomputes the total power whenever any channel voltage or current changes. Channels
            /// are paired by index, so VoltageIds needs at least as many entries as CurrentIds. The
            /// changed key takes the new value, and the others come from GetValue.
            /// </summary>
            private IDictionary<string, object> ParseMultiChPowerCalculations(string key, object value)
            {
                Dictionary<string, object> r = new Dictionary<string, object>();

                MultiChannelPowerCalculations multiChannelPowerIds = this.links.MultiChannelPowerCalculations;
                if (multiChannelPowerIds != null)
                {
                    if (multiChannelPowerIds.VoltageIds.Contains(key) || multiChannelPowerIds.CurrentIds.Contains(key))
                    {
                        var totalPower = 0.0;
                        for (int i = 0; i < multiChannelPowerIds.CurrentIds.Length; ++i)
                        {
                            object v_val;
                            if (multiChannelPowerIds.VoltageIds[i] == key)
                            {
                                v_val = value;
                            }
                            else
                            {
                                v_val = this.GetValue(multiChannelPowerIds.VoltageIds[i]);
                            }

                            object c_val;
                            if (multiChannelPowerIds.CurrentIds[i] == key)
                            {
                                c_val = value;
                            }
                            else
                            {
                                c_val = this.GetValue(multiChannelPowerIds.CurrentIds[i]);
                            }


                            // Each current is divided by 1000 before multiplying. For example,
                            // voltage 30 and current 350 add 30 * 0.35 = 10.5 to the total.
                            var convertedCurrent = Convert.ToDouble(c_val) / 1000;
                            var convertedVoltage = Convert.ToDouble(v_val);
                            totalPower += convertedVoltage * convertedCurrent;
                        }

                        r.Add(multiChannelPowerIds.SumPowerId, totalPower);
                    }
                }


                return r;
            }


            /// <summary>
            /// Handles two directions. A channel current change recalculates the base current and
            /// every scale byte. A base current change recalculates each channel current from the
            /// stored scales. In both cases the sum current is refreshed.
            /// </summary>
            private IDictionary<string, object> ParseMultiChCurrentScaling(string key, object value)
            {
                Dictionary<string, object> r = new Dictionary<string, object>();

                MultiChannelCurrentScalingModifier multiChannelCurrentScaling = this.links.MultiChannelCurrentScaling;
                if (multiChannelCurrentScaling != null)
                {
                    if (multiChannelCurrentScaling.IdsToScaleIds.ContainsKey(key))
                    {
                        // The changed current comes first, and the other current ids follow in the
                        // key order of IdsToScaleIds. Index i then ties each current id to
                        // scale_values[i] and current_values[i].
                        List<(string, double)> scale_and_current_values = new List<(string, double)>() { (key, Convert.ToDouble(value)) };
                        foreach (var id in multiChannelCurrentScaling.IdsToScaleIds.Keys.Where((string id) => id != key))
                        {
                            scale_and_current_values.Add((id, Convert.ToDouble(this.GetValue(id))));
                        }


                        var scale_data = MultiChannelScalingCalculator.GetBaseCurrentAndScales(new MultiChannelCurrentSettings()
                        {
                            current_values = scale_and_current_values.Select((a) => Convert.ToSingle(a.Item2)).ToArray()
                        });

                        r.Add(multiChannelCurrentScaling.BaseCurrentId, scale_data.base_current);
                        for (int i = 0; i < scale_and_current_values.Count; ++i)
                        {
                            string currentId = scale_and_current_values[i].Item1;
                            string scaleId = multiChannelCurrentScaling.IdsToScaleIds[currentId];
                            byte scaleValue = scale_data.scale_values[i];
                            r.Add(scaleId, scaleValue);
                        }

                        // Currents are recomputed from the base current and scale bytes just
                        // produced, and written back for every channel, the changed key included.
                        // The stored currents therefore match what the raw values give rather than
                        // the requested numbers.
                        var actualCurrentSettings = MultiChannelScalingCalculator.GetCurrentValuesFromRawValues(scale_data);
                        for (int i = 0; i < scale_and_current_values.Count; ++i)
                        {
                            string currentId = scale_and_current_values[i].Item1;
                            var curval = actualCurrentSettings.current_values[i];
                            r.Add(currentId, (double)curval);
                        }

                        // The sum is taken over the recomputed currents, not the requested ones.
                        double total = 0.0;
                        foreach (var cur in actualCurrentSettings.current_values)
                        {
                            total += cur;
                        }

                        r.Add(multiChannelCurrentScaling.SumCurrentId, total);
                    }

                    else if (multiChannelCurrentScaling.BaseCurrentId == key)
                    {
                        // Here the list holds scale ids in the value order of IdsToScaleIds, read
                        // as 16-bit numbers through the cache or config. They are then narrowed to
                        // bytes, so a scale above 255 throws in Convert.ToByte.
                        List<(string, ushort)> scale_and_current_values = new List<(string, ushort)>();
                        foreach (var id in multiChannelCurrentScaling.IdsToScaleIds.Values)
                        {
                            scale_and_current_values.Add((id, this.GetUInt16Value(id)));
                        }

                        var actualCurrentSettings = MultiChannelScalingCalculator.GetCurrentValuesFromRawValues(
                              new MultiChannelCurrentScaleData()
                              {
                                  base_current = Convert.ToUInt16(value),
                                  scale_values = scale_and_current_values.Select((a) => Convert.ToByte(a.Item2)).ToArray()
                              });


                        for (int i = 0; i < scale_and_current_values.Count; ++i)
                        {
                            string scale_id = scale_and_current_values[i].Item1;
                            // Reverse lookup from scale id to current id. If two current ids share
                            // one scale id, First always returns the earlier one.
                            var current_parameter_key = multiChannelCurrentScaling.IdsToScaleIds
                                                     .Where((a) => a.Value == scale_id)
                                                     .First()
                                                     .Key;
                            var curval = actualCurrentSettings.current_values[i];
                            r.Add(current_parameter_key, (double)curval);
                        }

                        double total = 0.0;
                        foreach (var cur in actualCurrentSettings.current_values)
                        {
                            total += cur;
                        }

                        r.Add(multiChannelCurrentScaling.SumCurrentId, total);
                    }
                }

                return r;
            }

            private IDictionary<string, object> ParseBoolLinks(string key, object value)
            {
                return this.ParsePositiveBoolLinks(key, value);
            }

            /// <summary>
            /// Every id in a group that contains the key gets the same value, the key itself
            /// included. If the key is in two groups that share an id, Dictionary.Add throws on the
            /// repeated id.
            /// </summary>
            private IDictionary<string, object> ParsePositiveBoolLinks(string key, object value)
            {
                Dictionary<string, object> r = new Dictionary<string, object>();
                var boolPositives = this.links.Boolean;
                if (boolPositives != null)
                {
                    foreach (var boolPositive in boolPositives)
                    {
                        // the positive is any id in list of Positive.
                        if (boolPositive.Positive.Contains(key))
                        {
                            foreach (var positive in boolPositive.Positive)
                            {
                                r.Add(positive, value);
                            }
                        }
                    }
                }

                return r;
            }

            /// <summary>
            /// For each slave, Value[0] is the value it takes while the master is true, and
            /// Value[1] is the value it gets back when the master turns false.
            /// </summary>
            private Dictionary<string, object> ParsePowerOnLastLevelModifier(string key, object value)
            {
                Dictionary<string, object> r = new Dictionary<string, object>();
                PowerOnLastLevelSafetyModifier pollLinks = this.links.PowerOnLastLevelModifier;
                if (pollLinks != null)
                {
                    if (key == pollLinks.MasterId)
                    {
                        if ((bool)value)
                        {
                            // add in slave overrides
                            foreach (var keyval in pollLinks.SlavesWithOverrideAndDefaultMap)
                            {
                                r.Add(keyval.Key, keyval.Value[0]);
                            }
                        }
                        else
                        {
                            // Only slaves whose stored value still equals Value[0] are reset to
                            // Value[1]. A slave set to anything else keeps its setting.
                            foreach (var keyval in pollLinks.SlavesWithOverrideAndDefaultMap)
                            {
                                var val = this.config.GetUInt16Value(keyval.Key, true);
                                if (val == keyval.Value[0])
                                {
                                    // add in default to overriden slaves.
                                    r.Add(keyval.Key, keyval.Value[1]);
                                }
                            }
                        }
                    }
                    else if (pollLinks.SlavesWithOverrideAndDefaultMap.ContainsKey(key))
                    {
                        // if slave changes, we need to know state of all other slaves to figure out if master changes.
                        var slave_id_state = this.GetSlaveIdState(pollLinks);

                        // The pending slave value replaces its stored value before the master is
                        // recalculated. For example, with slaves A and B both having Value[0] 254,
                        // B stored at 254 and A changing to 254 gives master true. The other
                        // slaves are read from the config, not the cache.
                        slave_id_state[key] = Convert.ToInt32(value);

                        this.SyncMasterIDValue(r, pollLinks, slave_id_state);
                    }
                }

                return r;
            }

            private void SyncMasterIDValue(Dictionary<string, object> r, PowerOnLastLevelSafetyModifier pollLinks, Dictionary<string, int> slave_id_state)
            {
                // A slave counts as overridden when its state equals its Value[0]. The master is
                // true only if every slave is overridden.
                var mastervalue = this.CalculatePoLLMasterIdState(slave_id_state.Select((x) => x.Value == pollLinks.SlavesWithOverrideAndDefaultMap[x.Key][0]).ToArray());
                bool? configValue = null;
                try
                {
                    configValue = this.config.GetBoolValue(pollLinks.MasterId, true);
                }
                catch (Exception)
                {
                    //Webclient and GP30 don't have all slave PLL. Those that they do have can be overridden so PLL master might not exist.
                }
                // The master is written only when it differs from the stored value. It is written
                // unconditionally when the stored value could not be read and configValue stayed
                // null.
                if (configValue.HasValue)
                {
                    if (mastervalue != configValue.Value)
                    {
                        r.Add(pollLinks.MasterId, mastervalue);
                    }
                }
                else
                {
                    r.Add(pollLinks.MasterId, mastervalue);
                }
            }

            private Dictionary<string, int> GetSlaveIdState(PowerOnLastLevelSafetyModifier pollLinks)
            {
                Dictionary<string, int> slave_id_state = new Dictionary<string, int>();

                foreach (var keyval in pollLinks.SlavesWithOverrideAndDefaultMap)
                {
                    var val = this.config.GetUInt16Value(keyval.Key, true);
                    slave_id_state.Add(keyval.Key, val);
                }

                return slave_id_state;
            }

            /// <summary>
            /// All returns true for an empty array, so a map with no slaves gives master true.
            /// </summary>
            private bool CalculatePoLLMasterIdState(bool[] slaves_are_overridden)
            {
                return slaves_are_overridden.All((x) => x);
            }
        }
    }
}
