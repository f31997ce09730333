/*
 * Extension helpers for driver configuration data. They flatten script lists from script groups,
 * turn the per-mode, per-instance config into plain dictionaries for serialization, rebuild that
 * config map, format and check simple values, and merge parameter link definitions. The
 * ParameterLinks MergeTwo joins each list field with first's items ahead of second's. It keeps
 * first's single-valued fields unless they are null, and hands callback options to the
 * OnChangedCallbackOpts overload. That overload uses Copy when only one side is present. Merged
 * results get new lists, so adding to them leaves the inputs unchanged, but the list elements are
 * the same object references.
 */
using driver_config_common.src.Driver;
using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.Features;
using driver_config_common.src.Driver.IO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace driver_config_common
{
    public static class ElvotraExtensions
    {
        /// <summary>
        /// Concatenates every group's NFC read scripts, in group order, into one new list; an empty
        /// sequence of groups gives an empty list.
        /// </summary>
        public static List<Script> GetNFCReadScripts(this IEnumerable<ScriptGroup> groups)
        {
            return CombineScripts(groups.Select(a => a.NFCReadScripts));
        }

        /// <summary>
        /// Same as the NFC variant but for DALI read scripts; ordering is group order, then each
        /// group's own script order.
        /// </summary>
        public static List<Script> GetDaliReadScripts(this IEnumerable<ScriptGroup> groups)
        {
            return CombineScripts(groups.Select(a => a.DaliReadScripts));
        }

        /// <summary>
        /// Appends each inner sequence in turn, so the result keeps outer order, then inner order;
        /// a null inner sequence makes AddRange throw ArgumentNullException.
        /// </summary>
        private static List<Script> CombineScripts(IEnumerable<IEnumerable<Script>> scripts)
        {
            List<Script> result = new List<Script>();

            foreach (IEnumerable<Script> item in scripts)
            {
                result.AddRange(item);
            }

            return result;
        }

        /// <summary>
        /// Mirrors the mode → instance nesting of config but replaces each IInstanceConfig with a
        /// new string-keyed dictionary built by enumerating its key/value pairs, so the result can
        /// be handed to a serializer.
        /// </summary>
        public static Dictionary<DriverMode, Dictionary<GroupInstance, Dictionary<string, object>>> GetSerializableConfig(
            this Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> config,
            Func<string, string> replace_key = null)
        {
            var result = new Dictionary<DriverMode, Dictionary<GroupInstance, Dictionary<string, object>>>();

            foreach (var mode in config.Keys)
            {
                var md = new Dictionary<GroupInstance, Dictionary<string, object>>();
                foreach (var instance in config[mode].Keys)
                {
                    var gc = new Dictionary<string, object>();
                    foreach (var c in config[mode][instance])
                    {
                        // Internal keys are dropped: anything starting with "_", "smart_" or
                        // "statistics_" is skipped, e.g. "smart_x" is removed while "level" is
                        // kept. The test runs on the original key, before replace_key renames it.
                        if (!c.Key.StartsWith("_") && !c.Key.StartsWith("smart_") && !c.Key.StartsWith("statistics_"))
                        {
                            var new_key_name = c.Key;
                            if (replace_key != null)
                            {
                                new_key_name = replace_key(c.Key);
                            }
                            // Add throws ArgumentException if replace_key maps two kept keys to
                            // the same name, so the renaming function must stay one-to-one over
                            // the kept keys.
                            gc.Add(new_key_name, c.Value);
                        }
                    }
                    md.Add(instance, gc);
                }
                result.Add(mode, md);
            }

            return result;
        }

        /// <summary>
        /// Rebuilds both dictionary levels and wraps each instance's AsDictionary in a new
        /// InstanceConfig. Adding or removing modes or instances in the result leaves to_copy
        /// unchanged, and every value comes back as InstanceConfig whatever its original type.
        /// </summary>
        public static Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> DeepCopy(this Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> to_copy)
        {
            var result = new Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>>();

            foreach (var mode in to_copy.Keys)
            {
                var md = new Dictionary<GroupInstance, IInstanceConfig>();
                foreach (var instance in to_copy[mode].Keys)
                {
                    var gc = new InstanceConfig(to_copy[mode][instance].AsDictionary);
                    md.Add(instance, gc);
                }
                result.Add(mode, md);
            }

            return result;
        }

        /// <summary>
        /// BitConverter.ToString on a single byte gives two uppercase hex digits with no dash
        /// separator, e.g. 10 becomes "0A".
        /// </summary>
        public static string ToHexString(this byte b)
        {
            return BitConverter.ToString(new byte[] { b });
        }

        /// <summary>
        /// True only for boxed built-in numeric types; char, bool, strings holding digits and null
        /// all return false.
        /// </summary>
        public static bool IsNumber(this object value)
        {
            return value is sbyte
                    || value is byte
                    || value is short
                    || value is ushort
                    || value is int
                    || value is uint
                    || value is long
                    || value is ulong
                    || value is float
                    || value is double
                    || value is decimal;
        }

        /// <summary>
        /// Swaps the two bytes of the value. For 0x1234, a &lt;&lt; 8 is 0x123400 and a &gt;&gt; 8
        /// is 0x12; OR gives 0x123412, and the ushort cast keeps the low 16 bits, 0x3412.
        /// </summary>
        public static ushort FlipBytes(this ushort a)
        {
            return (ushort)((a << 8) | (a >> 8));
        }

        /// <summary>
        /// Maps each feature group key to that group's intra-group links. Keys come from a
        /// dictionary, so Add never collides, and the values are the same ParameterLinks objects
        /// rather than copies.
        /// </summary>
        public static Dictionary<string, ParameterLinks> GetParameterLinks(this ImmutableDictionary<string, FeatureGroup> fgs)
        {
            var result = new Dictionary<string, ParameterLinks>();

            foreach (var fg in fgs)
            {
                result.Add(fg.Key, fg.Value.IntraGroupParameterLinks);
            }

            return result;
        }

        /// <summary>
        /// Neither argument is modified. The result is a new ParameterLinks whose list fields are
        /// new lists and whose single-valued fields are taken by reference.
        /// </summary>
        public static ParameterLinks MergeTwo(this ParameterLinks first, ParameterLinks second)
        {
            var result = new ParameterLinks();

            // List fields follow one rule: null on both sides stays null, one side present is
            // copied, and both present gives first's items followed by second's. Duplicates are
            // kept.
            if (second.Boolean != null)
            {
                if (first.Boolean == null)
                {
                    result.Boolean = new List<BooleanModifier>(second.Boolean);
                }
                else
                {
                    result.Boolean = new List<BooleanModifier>(first.Boolean);
                    result.Boolean.AddRange(second.Boolean);
                }
            }
            else
            {
                if (first.Boolean != null)
                {
                    result.Boolean = new List<BooleanModifier>(first.Boolean);
                }
            }

            if (second.BooleanToByte != null)
            {
                if (first.BooleanToByte == null)
                {
                    result.BooleanToByte = new List<BooleanToByteLink>(second.BooleanToByte);
                }
                else
                {
                    result.BooleanToByte = new List<BooleanToByteLink>(first.BooleanToByte);
                    result.BooleanToByte.AddRange(second.BooleanToByte);
                }
            }
            else
            {
                if (first.BooleanToByte != null)
                {
                    result.BooleanToByte = new List<BooleanToByteLink>(first.BooleanToByte);
                }
            }

            if (second.OverrideValueLinks != null)
            {
                if (first.OverrideValueLinks == null)
                {
                    result.OverrideValueLinks = new List<OverrideValueLink>(second.OverrideValueLinks);
                }
                else
                {
                    result.OverrideValueLinks = new List<OverrideValueLink>(first.OverrideValueLinks);
                    result.OverrideValueLinks.AddRange(second.OverrideValueLinks);
                }
            }
            else
            {
                if (first.OverrideValueLinks != null)
                {
                    result.OverrideValueLinks = new List<OverrideValueLink>(first.OverrideValueLinks);
                }
            }

            // Single-valued fields prefer first; second is used only when first's value is null,
            // e.g. first null and second set gives second.
            result.MultiChannelCurrentScaling = first.MultiChannelCurrentScaling;
            if (first.MultiChannelCurrentScaling == null && second.MultiChannelCurrentScaling != null)
            {
                result.MultiChannelCurrentScaling = second.MultiChannelCurrentScaling;
            }

            result.MultiChannelPowerCalculations = first.MultiChannelPowerCalculations;
            if (first.MultiChannelPowerCalculations == null && second.MultiChannelPowerCalculations != null)
            {
                result.MultiChannelPowerCalculations = second.MultiChannelPowerCalculations;
            }


            result.PowerOnLastLevelModifier = first.PowerOnLastLevelModifier;
            if (first.PowerOnLastLevelModifier == null && second.PowerOnLastLevelModifier != null)
            {
                result.PowerOnLastLevelModifier = second.PowerOnLastLevelModifier;
            }


            result.SumInteger = first.SumInteger;
            if (first.SumInteger == null && second.SumInteger != null)
            {
                result.SumInteger = second.SumInteger;
            }

            // Callback options merge through the overload below, which accepts either or both
            // sides being null.
            result.OnChangedCallbacks = MergeTwo(first.OnChangedCallbacks, second.OnChangedCallbacks);

            return result;
        }

        /// <summary>
        /// Returns null when both are null, and a Copy of whichever side is present when only one
        /// is. Only when both exist does it build a combined object.
        /// </summary>
        public static OnChangedCallbackOpts MergeTwo(this OnChangedCallbackOpts first, OnChangedCallbackOpts second)
        {
            if (first == null && second == null)
            {
                // both null
                return null;
            }

            if (first != null && second == null)
            {
                return Copy(first);
            }

            if (first == null && second != null)
            {
                return Copy(second);
            }

            // In the combined case both first.BoolOpts and second.BoolOpts are read without a null
            // check, so each must be non-null here.
            OnChangedCallbackOpts opts = new OnChangedCallbackOpts()
            {
                BoolOpts = new BoolControlCallbackOpts()
            };

            // OnChanged, OnChecked and OnUnChecked each use the same join: first's entries, then
            // second's, with null only if both are null.
            if (first.BoolOpts.OnChanged != null)
            {
                if (second.BoolOpts.OnChanged == null)
                {
                    opts.BoolOpts.OnChanged = new List<BoolOnChangedCallbackOpts>(first.BoolOpts.OnChanged);
                }
                else
                {
                    opts.BoolOpts.OnChanged = new List<BoolOnChangedCallbackOpts>(first.BoolOpts.OnChanged);
                    opts.BoolOpts.OnChanged.AddRange(second.BoolOpts.OnChanged);
                }
            }
            else if (second.BoolOpts.OnChanged != null)
            {
                opts.BoolOpts.OnChanged = new List<BoolOnChangedCallbackOpts>(second.BoolOpts.OnChanged);
            }


            // OnChecked is merged independently of OnChanged, so one list may be null while
            // another is populated.
            if (first.BoolOpts.OnChecked != null)
            {
                if (second.BoolOpts.OnChecked == null)
                {
                    opts.BoolOpts.OnChecked = new List<BoolOnCheckedCallbackOpts>(first.BoolOpts.OnChecked);
                }
                else
                {
                    opts.BoolOpts.OnChecked = new List<BoolOnCheckedCallbackOpts>(first.BoolOpts.OnChecked);
                    opts.BoolOpts.OnChecked.AddRange(second.BoolOpts.OnChecked);
                }
            }
            else if (second.BoolOpts.OnChecked != null)
            {
                opts.BoolOpts.OnChecked = new List<BoolOnCheckedCallbackOpts>(second.BoolOpts.OnChecked);
            }


            // OnUnChecked shares the BoolOnCheckedCallbackOpts element type with OnChecked but is
            // kept as a separate list.
            if (first.BoolOpts.OnUnChecked != null)
            {
                if (second.BoolOpts.OnUnChecked == null)
                {
                    opts.BoolOpts.OnUnChecked = new List<BoolOnCheckedCallbackOpts>(first.BoolOpts.OnUnChecked);
                }
                else
                {
                    opts.BoolOpts.OnUnChecked = new List<BoolOnCheckedCallbackOpts>(first.BoolOpts.OnUnChecked);
                    opts.BoolOpts.OnUnChecked.AddRange(second.BoolOpts.OnUnChecked);
                }
            }
            else if (second.BoolOpts.OnUnChecked != null)
            {
                opts.BoolOpts.OnUnChecked = new List<BoolOnCheckedCallbackOpts>(second.BoolOpts.OnUnChecked);
            }

            return opts;
        }

        /// <summary>
        /// Produces new lists holding the same callback entries, so later AddRange calls on the
        /// merged result do not grow the source's lists; ops.BoolOpts must be non-null.
        /// </summary>
        private static OnChangedCallbackOpts Copy(OnChangedCallbackOpts ops)
        {
            OnChangedCallbackOpts new_ops = new OnChangedCallbackOpts()
            {
                BoolOpts = new BoolControlCallbackOpts()
            };

            // A null list in the source stays null in the copy rather than becoming an empty list.
            if (ops.BoolOpts.OnChanged != null)
            {
                new_ops.BoolOpts.OnChanged = new List<BoolOnChangedCallbackOpts>(ops.BoolOpts.OnChanged);
            }

            if (ops.BoolOpts.OnChecked != null)
            {
                new_ops.BoolOpts.OnChecked = new List<BoolOnCheckedCallbackOpts>(ops.BoolOpts.OnChecked);
            }

            if (ops.BoolOpts.OnUnChecked != null)
            {
                new_ops.BoolOpts.OnUnChecked = new List<BoolOnCheckedCallbackOpts>(ops.BoolOpts.OnUnChecked);
            }

            return new_ops;
        }
    }
}
