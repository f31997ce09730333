/*
 * Holds one instance's configuration as a string-keyed dictionary and turns loosely typed inputs
 * such as strings, JSON values and numbers into stored values. Writes go through SetValue, which
 * parses the input unless it is native and, for linearDimmingCurve, also stores _physicalMinimum
 * before storing the value. The SetValueWithVariableMod methods first pass a write through a
 * ParameterLinkParser so that linked values are written together. Reads go through
 * GetValueNoThrow, which either interprets the key as a literal or looks it up, and the typed
 * getters build on it.
 */
using driver_config_common.src.Driver.IO;
using driver_config_common.src.Driver.Parameters;
using driver_config_common.src.DriverInterfaces.DALI;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace driver_config_common.src.Driver.Config
{
    public class InstanceConfig : IInstanceConfig, IDynamicVariables
    {
        /// <summary>
        /// The values constructor replaces this with the caller's own dictionary, so changes made
        /// by either side are seen by both.
        /// </summary>
        private readonly Dictionary<string, object> dynamicVariables = new Dictionary<string, object>();
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The copy is shallow: the stored value objects themselves are not cloned.
        /// </summary>
        public Dictionary<string, object> AsDictionary
        {
            get
            {
                // Return a copy in order to prevent external modifications
                return new Dictionary<string, object>(dynamicVariables);
            }
        }

        public InstanceConfig()
        {
        }

        public InstanceConfig(Dictionary<string, object> values)
        {
            this.dynamicVariables = values;
        }

        public void Reset()
        {
            dynamicVariables.Clear();
        }

        public void RemoveKey(string key)
        {
            dynamicVariables.Remove(key);
        }

        /// <summary>
        /// Non-native values are resolved by GetValue rules, for example "0x1F" becomes 31 and
        /// "true" becomes true, while an unresolvable string becomes null and throws. Returns the
        /// new physical minimum only when linearDimmingCurve changes; otherwise it returns null.
        /// </summary>
        public byte? SetValue(string key, object value, bool isNative = false)
        {
            object parsedValue;
            if (isNative)
            {
                // We don't want to parse the given value but use it directly as given
                parsedValue = value;
            }
            else
            {
                parsedValue = GetParsedValueForArguments(key, value);
                if (parsedValue == null)
                {
                    throw new InvalidOperationException("Parser will not set a null value for " + key);
                }
            }

            // This must run before the store below, because the handler compares against the
            // previously stored curve value; the parsed value must be a bool here or the cast
            // fails.
            byte? physicalMinimum = null;
            if (key.Equals("linearDimmingCurve"))
            {
                physicalMinimum = HandleLinearDimmingCurveSetValue(parsedValue);
            }

            logger.Debug($"setvalue: {key}={parsedValue}");

            // set the value
            dynamicVariables[key] = parsedValue;

            return physicalMinimum;
        }

        /// <summary>
        /// "recursive" means this checks for variablemodifier in variablemodifier.<br></br>
        /// Sets value and its variable mods with recursive check.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="isNative"> false = no sanitixation to byte, etc.</param>
        /// <returns>All changed values</returns>
        public Dictionary<string, object> SetValueWithVariableModRecursive(ParameterLinkParser vmp, string key, object value, bool isNative = false)
        {
            // Writes two generations of linked values: the parser's output for the key, then the
            // parser's output for each other key in that result. Both parser runs see the values
            // stored before any write. The parser output must contain key itself or the lookup
            // throws. The requested key always keeps its wanted value, and for a clash between
            // generations the first-generation value wins and the clash is only logged.
            // _physicalMinimum is added when any write returned one, and the last such write wins.
            if (vmp != null)
            {
                // "this" as InstanceConfig is to be searched in the parser as the second parameter,
                // so that dependant (parameters this depends on) parameters can be found in the parser.

                IDictionary<string, object> gen_one = vmp.ParseVariableModifiers(key, value, this);

                object wanted_value = gen_one[key];
                gen_one.Remove(key);
                var extra_values = new List<KeyValuePair<string, object>>();
                foreach (var kv in gen_one) // foreach gen 1
                {
                    IDictionary<string, object> vmp_gen_2 = vmp.ParseVariableModifiers(kv.Key, kv.Value, this);
                    foreach (var kv_gen2 in vmp_gen_2)
                    {
                        extra_values.Add(kv_gen2);
                    }
                }


                Dictionary<string, object> to_be_changed = new Dictionary<string, object>(gen_one);
                if (!to_be_changed.ContainsKey(key))
                {
                    to_be_changed.Add(key, wanted_value); // to keep value
                }

                foreach (var extra_kv in extra_values)
                {
                    if (to_be_changed.ContainsKey(extra_kv.Key))
                    {
                        logger.Info("Recursive variablemodifier parser trying to overwrite gen1 key " + extra_kv.Key + " value" + $", gen_1: {to_be_changed[extra_kv.Key]}, gen_2: {extra_kv.Value}");
                    }
                    else
                    {
                        to_be_changed.Add(extra_kv.Key, extra_kv.Value);
                    }
                }

                byte? physicalMinimum = null;
                foreach (var kv in to_be_changed)
                {
                    byte? should_be_byte = SetValue(kv.Key, kv.Value, isNative);
                    if (should_be_byte != null)
                        physicalMinimum = should_be_byte;
                }
                if (physicalMinimum != null)
                    to_be_changed.Add("_physicalMinimum", physicalMinimum.Value);

                return to_be_changed;
            }
            else
            {
                // Without a parser, the returned dictionary holds the raw, unparsed value rather
                // than the stored one.
                byte? physicalMinimum = SetValue(key, value, isNative);
                if (physicalMinimum != null)
                    return new Dictionary<string, object>() { { key, value }, { "_physicalMinimum", physicalMinimum.Value } };
                else
                    return new Dictionary<string, object>() { { key, value } };
            }
        }

        /// <summary>
        /// Only one generation of links is followed, and the parser's own dictionary is returned
        /// unchanged. Any physical minimum is stored by SetValue but is not reported in the result.
        /// </summary>
        public IDictionary<string, object> SetValueWithVariableMod(ParameterLinkParser vmp, string key, object value, bool isNative = false)
        {
            if (vmp != null)
            {
                IDictionary<string, object> variablemodifier = vmp.ParseVariableModifiers(key, value, this);

                foreach (var kv in variablemodifier)
                {
                    SetValue(kv.Key, kv.Value, isNative);
                }

                return variablemodifier;
            }
            else
            {
                SetValue(key, value, isNative);
                return new Dictionary<string, object>() { { key, value } };
            }
        }

        /// <summary>
        /// Does nothing when the curve is set to the value it already has. Otherwise it reads
        /// _physicalMinLin for true or _physicalMinLog for false, which must be stored and lie in
        /// 0..255. It then stores that value as _physicalMinimum, for example curve true with
        /// _physicalMinLin = 12 stores and returns 12. The value is stored through parsing, so it
        /// ends up as an int.
        /// </summary>
        private byte? HandleLinearDimmingCurveSetValue(object parsedValue)
        {
            byte? physicalMinimum = null;
            bool setPhysicalMin = true;
            if (dynamicVariables.ContainsKey("linearDimmingCurve"))
            {
                object currentValue = dynamicVariables["linearDimmingCurve"];
                if (parsedValue.Equals(currentValue))
                {
                    setPhysicalMin = false;
                }
            }
            if (setPhysicalMin)
            {
                string physicalMin;
                if (((bool)parsedValue)) // is linear
                {
                    physicalMin = "_physicalMinLin";
                }
                else
                {
                    physicalMin = "_physicalMinLog";
                }

                physicalMinimum = GetByteValue(physicalMin, true);
                SetValue("_physicalMinimum", physicalMinimum);
            }

            return physicalMinimum;
        }

        /// <summary>
        /// These two ids are parsed as long so that values beyond the Int32 range survive; any
        /// other key's decimal string that overflows Int32 is instead looked up as a stored key
        /// name.
        /// </summary>
        private object GetParsedValueForArguments(string key, object value)
        {
            if (key.Equals("oemGtin") || key.Equals("oemIdNumber"))
            {
                return GetLongValue(value);
            }
            else
            {
                return GetValue(value);
            }
        }

        /// <summary>
        /// <para>key = value id OR idm value OR normal value</para>
        /// <para>returns value in byte(), int(), string(), etc. or throws IO.NoValueFoundException</para>
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isDynamicVariable"></param>
        /// <returns>object</returns>
        public object GetValue(object key, bool isDynamicVariable = false)
        {
            object value = GetValueNoThrow(key, isDynamicVariable);
            if (value == null)
            {
                throw new IO.NoValueFoundException($"No dynamic variable with key '{key}'");
            }
            return value;
        }

        /// <summary>
        /// <para>key = value id OR idm value OR normal value</para>
        /// <para>returns value in byte(), int(), string(), etc. or null</para>
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isDynamicVariable"></param>
        /// <returns></returns>
        public object GetValueNoThrow(object key, bool isDynamicVariable = false)
        {
            if (isDynamicVariable)
            {
                string dvSearchKey = (string)key;
                if (dynamicVariables.ContainsKey(dvSearchKey))
                {
                    return dynamicVariables[dvSearchKey];
                }
                else
                {
                    logger.Debug($"GetValue non-parseable Id {key} failed");
                    return null;
                }
            }

            // get value itself
            if (key.GetType() == typeof(bool))
            {
                return key;
            }
            if (key is long)
            {
                return key;
            }
            if (key is int || key is UInt16 || key is byte)
            {
                return Convert.ToInt32(key);
            }
            if (key is uint || key is ulong)
            {
                return key;
            }
            if (key.GetType() == typeof(string))
            {
                string stringKey = (string)key;

                if (stringKey.Length >= 3 && stringKey.Substring(0, 2).Equals("0x"))
                {
                    // Base-16 parsing throws FormatException on bad digits instead of returning
                    // null, for example "0xZZ".
                    return Convert.ToInt32(stringKey, 16);
                }
                if (Int32.TryParse(stringKey, out Int32 it))
                {
                    return it;
                }
                else if (stringKey.ToLower().Equals("true"))
                {
                    return true;
                }
                else if (stringKey.ToLower().Equals("false"))
                {
                    return false;
                }
                else if (DaliNetwork.GetCommandByName(stringKey, out byte command))
                {
                    return command;
                }
                if (dynamicVariables.ContainsKey(stringKey))
                {
                    return dynamicVariables[stringKey];
                }
                else
                {
                    logger.Debug($"GetValue parsing failed for Id {key}, Value {stringKey}");
                    return null;
                }
            }
            if (key.GetType() == typeof(double))
            {
                return key;
            }
            // JSON values are unwrapped and resolved by their inner value, so a JSON string
            // follows the string rules and a JSON null gives null.
            if (key is JValue)
            {
                JValue siv = key as JValue;
                return siv.Value == null ? null : GetValueNoThrow(siv.Value, isDynamicVariable);
            }

            logger.Debug($"GetValue returning null for Id {key}");
            return null;
        }

        /// <summary>
        /// The value is converted to int first, so true gives 1, a double is rounded, and a long
        /// beyond the Int32 range throws before the range check; for example 300 throws while
        /// "0xFF" gives 255.
        /// </summary>
        public byte GetByteValue(object key, bool isDynamicVariable = false)
        {
            var val = Convert.ToInt32(GetValue(key, isDynamicVariable));
            if (val <= 255 && val >= 0)
            {
                return (byte)val;
            }
            else
            {
                throw new Exception("Byte out of range!");
            }
        }

        /// <summary>
        /// Same conversion as GetByteValue, with the range 0..65535.
        /// </summary>
        public UInt16 GetUInt16Value(object key, bool isDynamicVariable = false)
        {
            var val = Convert.ToInt32(GetValue(key, isDynamicVariable));
            if (val <= 65535 && val >= 0)
            {
                return (UInt16)val;
            }
            else
            {
                throw new Exception("UInt16 out of range!");
            }
        }

        public long GetLongValue(object key, bool isDynamicVariable = false)
        {
            long val;
            // Only strings go through GetValue, after a number beyond 32 bits is parsed here;
            // other objects are converted directly with the invariant culture.
            if (key.GetType() == typeof(string))
            {
                // With isDynamicVariable the string is always treated as a key; otherwise
                // "5000000000" is parsed here directly, and a non-numeric string such as a key
                // name falls back to GetValue.
                val = !isDynamicVariable && Int64.TryParse((string)key, NumberStyles.Integer, CultureInfo.InvariantCulture, out long parsed)
                    ? parsed
                    : Convert.ToInt64(GetValue(key, isDynamicVariable), CultureInfo.InvariantCulture);
            }
            else
            {
                val = Convert.ToInt64(key, CultureInfo.InvariantCulture);
            }
            return val;
        }

        public ulong GetULongValue(object key, bool isDynamicVariable = false)
        {
            ulong val;
            // A string is always resolved through GetValue, so it yields a value only if those
            // rules resolve it, for example "0x10" gives 16.
            if (key.GetType() == typeof(string))
            {
                val = Convert.ToUInt64(GetValue(key, isDynamicVariable), CultureInfo.InvariantCulture);
            }
            else
            {
                val = Convert.ToUInt64(key, CultureInfo.InvariantCulture);
            }
            return val;
        }

        public bool GetBoolValue(object key, bool isDynamicVariable = false)
        {
            // Only an actual bool is accepted; the strings "true" and "false" are turned into bool
            // by GetValue, but a number such as 1 is rejected.
            object value = GetValue(key, isDynamicVariable);
            if (value.GetType() == typeof(bool))
            {
                return (bool)value;
            }
            else
            {
                throw new Exception("Not a boolean!");
            }
        }

        /// <summary>
        /// Returns false when the key is absent. A bool is set to false and a number is set to int
        /// 0, which can change its stored type; for example, a stored long 7 becomes int 0. Any
        /// other type throws.
        /// </summary>
        public bool ResetDynamicVariablesValue(string key)
        {
            // reset button etc.
            if(!dynamicVariables.TryGetValue(key, out object value))
            {
                return false;
            }

            if (value.GetType() == typeof(bool))
            {
                dynamicVariables[key] = false;
            }
            else if (ElvotraExtensions.IsNumber(value))
            {
                dynamicVariables[key] = 0;
            }
            else
            {
                throw new Exception("Couldn't reset dynamic variable value!");
            }
            return true;
        }

        /// <summary>
        /// Enumerates the live dictionary rather than a copy, so changing the configuration during
        /// enumeration throws InvalidOperationException.
        /// </summary>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return dynamicVariables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return dynamicVariables.GetEnumerator();
        }
    }
}
