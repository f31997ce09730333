/*
 * Runs JSON scripts against an instance configuration. Each script line is a JSON array whose
 * first element names a command and whose remaining elements are arguments. The instance config
 * resolves those arguments, and the commands then set or remove config values, do bit and byte
 * arithmetic, branch, run formulas, talk to a DALI endpoint, or read and write mapped parameters.
 * ParseScript walks the lines in order, keeps the current line's elements in a shared field that
 * the argument helpers read by index, and dispatches on the command name. The "if" command
 * recurses into ParseScript with the chosen branch.
 */
namespace driver_config_common.src.Driver.IO
{
    using driver_config_common.src.Driver.Config;
    using driver_config_common.src.Driver.Parameters;
    using driver_config_common.src.DriverInterfaces.DALI;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    public class Parser : IParser
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private class ResetException : Exception
        {
            public ResetException(string m) : base(m) { }
        }

        /// <summary>
        /// Elements of the line being run, with the command name at index 0. It is reassigned for
        /// every line, and a nested ParseScript call from "if" replaces it, so no step may read it
        /// after that call returns.
        /// </summary>
        private JToken[] _parserCommand;

        /// <summary>
        /// Unwraps a plain JSON value to its raw .NET value before the instance config resolves it;
        /// arrays and objects are passed on as tokens. An index past the end of the line throws.
        /// </summary>
        private object GetValueForArg(IInstanceConfig ic, int index)
        {
            object val = _parserCommand[index];
            if (val is JValue)
            {
                val = (val as JValue).Value;
            }
            return ic.GetValue(val);
        }
        /// <summary>
        /// Unlike the other helpers, a missing argument yields false instead of throwing, which
        /// makes trailing flags optional; for example, SetBit without a fourth element clears the
        /// bit.
        /// </summary>
        private bool GetBoolValueForArg(IInstanceConfig ic, int index)
        {
            if (_parserCommand.Count() > index)
            {
                object val = _parserCommand[index];
                if (val is JValue)
                {
                    val = (val as JValue).Value;
                }
                return ic.GetBoolValue(val, false);
            }
            return false;
        }
        /// <summary>
        /// Same unwrapping as GetValueForArg, with the config converting the value to the narrower
        /// type; the UInt16 and long helpers below work the same way.
        /// </summary>
        private byte GetByteValueForArg(IInstanceConfig ic, int index)
        {
            object val = _parserCommand[index];
            if (val is JValue) val = (val as JValue).Value;
            return ic.GetByteValue(val);
        }
        private UInt16 GetUInt16ValueForArg(IInstanceConfig ic, int index)
        {
            object val = _parserCommand[index];
            if (val is JValue) val = (val as JValue).Value;
            return ic.GetUInt16Value(val);
        }
        private long GetLongValueForArg(IInstanceConfig ic, int index)
        {
            object val = _parserCommand[index];
            if (val is JValue) val = (val as JValue).Value;
            return ic.GetLongValue(val);
        }



        /// <summary>
        /// Scripts run one after another with the same config and collaborators, and an exception
        /// in one stops the rest.
        /// </summary>
        public void ParseScripts(IEnumerable<Script> scripts,
                                 IInstanceConfig instanceConfig,
                                 IMappedParameterOperator mappedParameterOperator,
                                 IInternalVariableSelector internal_var_selector,
                                 IDaliEndpoint daliEndpoint,
                                 ParameterLinkParser variableModifierParser)
        {
            foreach (Script v_Script in scripts)
            {
                ParseScript(v_Script,
                            instanceConfig,
                            mappedParameterOperator,
                            internal_var_selector,
                            daliEndpoint,
                            variableModifierParser);
            }
        }

        /// <summary>
        /// Passes null for the mapped parameter operator, the variable selector and the DALI
        /// endpoint, so scripts run this way cannot use the endpoint or mapped-value commands,
        /// which dereference these and throw.
        /// </summary>
        public void ParseScript(Script script, IInstanceConfig instanceConfig, ParameterLinkParser variableModifierParser)
        {
            ParseScript(script, instanceConfig, null, null, null, variableModifierParser);
        }

        /// <summary>
        /// Lines run strictly in order, and an exception stops the script while leaving values set
        /// by earlier lines in place.
        /// </summary>
        public void ParseScript(Script script,
                                IInstanceConfig instanceConfig,
                                IMappedParameterOperator mappedParameterOperator,
                                IInternalVariableSelector internal_var_selector,
                                IDaliEndpoint daliEndpoint,
                                ParameterLinkParser variableModifierParser)
        {
            foreach (JToken arg in script.ScriptLines)
            {
                // Values() yields the line array's elements, so index 0 is the command name and
                // arguments start at 1.
                _parserCommand = arg.Values<JToken>().ToArray();
                var v_parser_cmd = arg.First().ToObject<string>();
                logger.Trace("Parser command: " + v_parser_cmd);
                switch (v_parser_cmd)
                {
                    // Layout is [cmd, source, targetId]; the source comes before the target.
                    case "SetValue":
                        {
                            var v_target = (string)_parserCommand[2];
                            instanceConfig.SetValue(v_target, GetValueForArg(instanceConfig, 1));
                            break;
                        }
                    case "RemoveKey":
                        {
                            var v_target = (string)_parserCommand[1];
                            instanceConfig.RemoveKey(v_target);
                        }
                        break;
                    // Layout is [cmd, bits, shift, targetId]. Example: bits 6 (binary 110) with
                    // shift 2 gives 4 & 6 = 4, so true is stored; shift 0 gives 1 & 6 = 0, so
                    // false is stored.
                    case "GetBit":
                        {
                            var v_bits = GetByteValueForArg(instanceConfig, 1);
                            var v_shift = GetByteValueForArg(instanceConfig, 2);
                            var v_value = false;
                            if (((1 << v_shift) & v_bits) > 0)
                            {
                                v_value = true;
                            }
                            var v_target = (string)_parserCommand[3];
                            instanceConfig.SetValue(v_target, v_value);
                        }
                        break;
                    // Reads the byte from argument 1 and writes the result back under that same
                    // argument taken as an id, so argument 1 must be a config id string. Example:
                    // value 5, bit 1 and flag true give 7; with the flag false or missing, 5 & ~2
                    // stays 5.
                    case "SetBit":
                        {
                            var v_result_bits = (string)_parserCommand[1];
                            byte v_val = GetByteValueForArg(instanceConfig, 1);
                            byte v_setBit = GetByteValueForArg(instanceConfig, 2);

                            if (GetBoolValueForArg(instanceConfig, 3))
                            {
                                v_val |= (byte)(1 << v_setBit);
                            }
                            else
                            {
                                v_val &= (byte)~(1 << v_setBit);
                            }
                            instanceConfig.SetValue(v_result_bits, v_val);
                            break;
                        }
                    // The expected byte is taken literally from the token rather than resolved
                    // through the config, and the target must be a JSON string or the line throws.
                    case "CheckBytesEqual":
                        {
                            var v_actual = GetByteValueForArg(instanceConfig, 1);
                            var v_expected = (byte)_parserCommand[2];
                            var targetJToken = _parserCommand[3];
                            if (targetJToken.Type != JTokenType.String)
                            {
                                throw new ArgumentException("Third arg not a string");
                            }
                            var v_target = targetJToken.ToObject<string>();
                            var v_result = v_actual == v_expected;
                            instanceConfig.SetValue(v_target, v_result, true);
                            break;
                        }
                    // Works like CheckBytesEqual but for longs; the expected value is again
                    // literal and is converted with Convert.ToInt64.
                    case "CheckLongEqual":
                        {
                            var v_actual = GetLongValueForArg(instanceConfig, 1);
                            var v_expected = Convert.ToInt64(_parserCommand[2]);
                            var v_target = (string)_parserCommand[3];
                            if (v_target == null)
                            {
                                throw new ArgumentException("Third arg not a string");
                            }
                            var v_result = v_actual == v_expected;
                            instanceConfig.SetValue(v_target, v_result);
                            break;
                        }
                    // Layout is [cmd, condition, {"true": [...], "false": [...]}]. The chosen
                    // branch must exist and hold at least one line, because Script rejects an
                    // empty array and a missing key gives a null array; that branch runs with the
                    // same config and collaborators.
                    case "if":
                        {
                            var cond = GetBoolValueForArg(instanceConfig, 1);
                            var v_ifobj = _parserCommand[2];
                            var v_keyname = cond ? "true" : "false";
                            var v_jarray = (JArray)v_ifobj[v_keyname];
                            ParseScript(new Script(v_jarray), instanceConfig, mappedParameterOperator, internal_var_selector, daliEndpoint, variableModifierParser);
                            break;
                        }
                    // Every argument after the command is one formula given as an array of
                    // strings; formulas run left to right, each with a new ScriptCalculator.
                    case "Calculate":
                        {
                            for (int i = 1; i < _parserCommand.Count(); i++)
                            {
                                var formula = ((JArray)_parserCommand[i]).Select(a => (string)a).ToArray();
                                new ScriptCalculator().Calculate(instanceConfig, formula);
                            }
                            break;
                        }
                    // For each listed id, the current value goes to the variable-modifier parser,
                    // and every pair it returns is stored except one keyed by the id itself, so
                    // the source value is not overwritten here.
                    case "ParseVariableModifiers":
                        {
                            var ids = (_parserCommand[1] as JArray).Select(a => (string)a).ToArray();
                            for (int i = 0; i < ids.Length; i++)
                            {
                                var id = ids[i];
                                var valueToParse = instanceConfig.GetValue(id, true);
                                foreach (KeyValuePair<string, object> pair in variableModifierParser.ParseVariableModifiers(id, valueToParse, instanceConfig).Where(a => a.Key != id))
                                {
                                    instanceConfig.SetValue(pair.Key, pair.Value, true);
                                }
                            }
                            break;
                        }
                    // Example: 0x1234 stores 0x12 under the upper id and 0x34 under the lower id.
                    case "SplitTwoByteValueToSingleByteValues":
                        {
                            var twoByteValue = GetUInt16ValueForArg(instanceConfig, 1);
                            var upperOutputConfigId = (string)_parserCommand[2];
                            var lowerOutputConfigId = (string)_parserCommand[3];
                            var upperValue = (byte)(twoByteValue >> 8);
                            var lowerValue = (byte)(twoByteValue & 0xFF);
                            instanceConfig.SetValue(upperOutputConfigId, upperValue);
                            instanceConfig.SetValue(lowerOutputConfigId, lowerValue);
                            break;
                        }
                    // Both inputs are read as 16-bit values and cut to their low byte, so 0x0112
                    // counts as 0x12; upper 0x12 and lower 0x34 give 0x1234, stored as an int.
                    case "JoinTwoSingleByteValuesToTwobyte":
                        {
                            var outputConfigId = (string)_parserCommand[3];
                            byte upperByteValue = (byte)GetUInt16ValueForArg(instanceConfig, 1);
                            byte lowerByteValue = (byte)GetUInt16ValueForArg(instanceConfig, 2);
                            instanceConfig.SetValue(outputConfigId, (upperByteValue << 8) | lowerByteValue);
                            break;
                        }
                    // This command and the DALI commands after it need a non-null endpoint; the
                    // result goes to the id at index 2.
                    case "QueryColourValue":
                        {
                            var outputConfigId = (string)_parserCommand[2];
                            var result = daliEndpoint.QueryColourValue(GetByteValueForArg(instanceConfig, 1));
                            instanceConfig.SetValue(outputConfigId, result);
                            break;
                        }
                    case "SendQuery":
                        {
                            var outputConfigId = (string)_parserCommand[2];
                            var result = daliEndpoint.SendQuery(GetByteValueForArg(instanceConfig, 1));
                            instanceConfig.SetValue(outputConfigId, result);
                            break;
                        }
                    // The DTR commands only pass a value to the endpoint and store nothing.
                    case "SetDTR16":
                        {
                            daliEndpoint.SetPortDTR16(GetUInt16ValueForArg(instanceConfig, 1));
                            break;
                        }
                    case "SetDTR0":
                        {
                            daliEndpoint.SetPortDTR0(GetByteValueForArg(instanceConfig, 1));
                            break;
                        }
                    case "SetDTR2":
                        {
                            daliEndpoint.SetPortDTR2(GetByteValueForArg(instanceConfig, 1));
                            break;
                        }
                    // Layout is [cmd, byte, byte, flag]; the flag is optional and defaults to
                    // false.
                    case "SendExtendedCommand":
                        {
                            daliEndpoint.SendExtendedCommand(GetByteValueForArg(instanceConfig, 1), GetByteValueForArg(instanceConfig, 2), GetBoolValueForArg(instanceConfig, 3));
                            break;
                        }
                    case "SendExtendedQuery":
                        {
                            var var_target = (string)_parserCommand[3];
                            var result = daliEndpoint.SendExtendedQuery(GetByteValueForArg(instanceConfig, 1), GetByteValueForArg(instanceConfig, 2));
                            instanceConfig.SetValue(var_target, result);
                            break;
                        }
                    // The flag at index 2 is optional and defaults to false.
                    case "SendCommand":
                        {
                            daliEndpoint.SendCommand(GetByteValueForArg(instanceConfig, 1), GetBoolValueForArg(instanceConfig, 2));
                            break;
                        }
                    // Layout is [cmd, bank, address, targetId]; the 16-bit reads below use the
                    // same slots.
                    case "ReadMemory":
                        {
                            var var_target = (string)_parserCommand[3];
                            var result = daliEndpoint.ReadMemory(GetByteValueForArg(instanceConfig, 1), GetByteValueForArg(instanceConfig, 2));
                            instanceConfig.SetValue(var_target, result);
                            break;
                        }
                    case "ReadMemory16":
                        {
                            var target = (string)_parserCommand[3];
                            var result = daliEndpoint.ReadMemory16(GetByteValueForArg(instanceConfig, 1), GetByteValueForArg(instanceConfig, 2), false);
                            instanceConfig.SetValue(target, result);
                            break;
                        }
                    // Differs from ReadMemory16 only by passing true as the final flag.
                    case "ReadMemory16MSBFirst":
                        {
                            var target = (string)_parserCommand[3];
                            var result = daliEndpoint.ReadMemory16(GetByteValueForArg(instanceConfig, 1), GetByteValueForArg(instanceConfig, 2), true);
                            instanceConfig.SetValue(target, result);
                            break;
                        }
                    // The byte count sits at index 4, after the target id at index 3.
                    case "ReadMemoryLong":
                        {
                            var target = (string)_parserCommand[3];
                            var result = daliEndpoint.ReadMemoryLong(GetByteValueForArg(instanceConfig, 1), GetByteValueForArg(instanceConfig, 2), GetByteValueForArg(instanceConfig, 4), true);
                            instanceConfig.SetValue(target, result);
                            break;
                        }
                    case "ReadRAM":
                        {
                            var target = (string)_parserCommand[2];
                            var result = daliEndpoint.ReadRAM(GetByteValueForArg(instanceConfig, 1));
                            instanceConfig.SetValue(target, result);
                            break;
                        }

                    case "ReadE2":
                        {
                            var target = (string)_parserCommand[2];
                            var result = daliEndpoint.ReadE2(GetByteValueForArg(instanceConfig, 1));
                            instanceConfig.SetValue(target, result);
                            break;
                        }

                    // Layout is [cmd, bank, address, value]; nothing is stored back.
                    case "WriteMemory":
                        {
                            daliEndpoint.WriteMemory(GetByteValueForArg(instanceConfig, 1), GetByteValueForArg(instanceConfig, 2), GetByteValueForArg(instanceConfig, 3));
                            break;
                        }
                    case "WriteMemory16":
                        {
                            daliEndpoint.WriteMemory16(GetByteValueForArg(instanceConfig, 1), GetByteValueForArg(instanceConfig, 2), GetUInt16ValueForArg(instanceConfig, 3), false);
                            break;
                        }
                    case "WriteMemory16MSBFirst":
                        {
                            var value = GetUInt16ValueForArg(instanceConfig, 3);
                            daliEndpoint.WriteMemory16(GetByteValueForArg(instanceConfig, 1), GetByteValueForArg(instanceConfig, 2), value, true);
                            break;
                        }
                    // Layout is [cmd, bank, address, value, byteCount], with the value read as a
                    // long.
                    case "WriteMemoryLong":
                        {
                            daliEndpoint.WriteMemoryLong(GetByteValueForArg(instanceConfig, 1), GetByteValueForArg(instanceConfig, 2),
                                                         GetLongValueForArg(instanceConfig, 3), GetByteValueForArg(instanceConfig, 4), true);
                            break;
                        }


                    // Passes 4 because the first of the five bytes holds the exponent and the next
                    // four hold the value; the 7-byte form passes 6 for the same reason.
                    case "ReadMemoryDaliScaled5Byte":
                        {
                            var v_bank = GetByteValueForArg(instanceConfig, 1);
                            var v_address = GetByteValueForArg(instanceConfig, 2);
                            var v_target = (string)_parserCommand[3];
                            this.ReadMemoryDaliScaled(daliEndpoint, instanceConfig, v_target, v_bank, v_address, 4);
                            break;
                        }
                    case "ReadMemoryDaliScaled7Byte":
                        {
                            var v_bank = GetByteValueForArg(instanceConfig, 1);
                            var v_address = GetByteValueForArg(instanceConfig, 2);
                            var v_target = (string)_parserCommand[3];
                            this.ReadMemoryDaliScaled(daliEndpoint, instanceConfig, v_target, v_bank, v_address, 6);
                            break;
                        }

                    // Argument 1 names the mapped parameter as either one string or an array of
                    // strings, and the operator must be non-null.
                    case "ReadMappedValue":
                        {
                            var var_parameter = mappedParameterOperator.Read(DynamicToObject.ToStringArray(_parserCommand[1]));
                            var var_target = (string)_parserCommand[2];
                            instanceConfig.SetValue(var_target, var_parameter);
                            break;
                        }

                    // Writes the config value for the target id only when no selector was given or
                    // the selector matches that id; otherwise the line is skipped with a trace
                    // message.
                    case "WriteMappedValue":
                        {
                            var var_target = (string)_parserCommand[2];
                            if(internal_var_selector == null || internal_var_selector.Matches(var_target))
                            {
                                var var_value = instanceConfig.GetValue(var_target);
                                mappedParameterOperator.Write(DynamicToObject.ToStringArray(_parserCommand[1]), var_value);
                            }
                            else
                            {
                                logger.Trace("Skipping script line for internal Id {} due to internal variable selector", var_target);
                            }
                            break;
                        }
                    // Same as the plain mapped read and write, but with the byte flag passed to
                    // both the operator and the config.
                    case "ReadMappedValueBytes":
                        {
                            var var_parameter = mappedParameterOperator.Read(DynamicToObject.ToStringArray(_parserCommand[1]), true);
                            var var_target = (string)_parserCommand[2];
                            instanceConfig.SetValue(var_target, var_parameter, true);
                            break;
                        }
                    case "WriteMappedValueBytes":
                        {
                            var var_target = (string)_parserCommand[2];
                            if (internal_var_selector == null || internal_var_selector.Matches(var_target))
                            {
                                var var_value = instanceConfig.GetValue(var_target, true);
                                mappedParameterOperator.Write(DynamicToObject.ToStringArray(_parserCommand[1]), var_value, true);
                            }
                            else
                            {
                                logger.Trace("Skipping script line for internal Id {} due to internal variable selector", var_target);
                            }
                            break;
                        }

                    // An unrecognised command stops the whole script, including any outer script
                    // that reached it through "if".
                    default:
                        throw new Exception("Script has an unknown command " + v_parser_cmd);
                }
            }
        }

        /// <summary>
        /// Reads a signed power-of-ten exponent at start_address, then a value of length bytes from
        /// the following address, and stores value times 10^exponent as a double. Example: exponent
        /// byte 0xFE is -2 and value 12345 gives 123.45. An address of 255 plus one wraps to 0
        /// through the byte cast.
        /// </summary>
        private void ReadMemoryDaliScaled(IDaliEndpoint daliEndpoint, IInstanceConfig instanceConfig, string target,
                                          byte bank, byte start_address, int length)
        {
            var v_scale = (sbyte)daliEndpoint.ReadMemory(bank, start_address);

            var v_value = daliEndpoint.ReadMemoryLong(bank, (byte)(start_address + 1), (byte)length, true);
            double v_scaled_value = Math.Pow(10, v_scale) * v_value;
            instanceConfig.SetValue(target, v_scaled_value);
        }
    }

    /// <summary>
    /// Turns a mapped-parameter argument into strings. A token with children is treated as an array
    /// and each child's text is returned; otherwise the token must be a JSON string value, returned
    /// as a one-element array. An empty array has no values, so it reaches the JValue cast, which
    /// fails.
    /// </summary>
    internal class DynamicToObject
    {
        internal static IEnumerable<string> ToStringArray(dynamic parameter_object)
        {
            if (parameter_object.HasValues)
            {
                return ((JArray)parameter_object).Children().Select(a => a.ToString());
            }
            else
            {
                string v_parameters = (string)((JValue)parameter_object).Value;
                return new string[] { v_parameters };
            }
        }
    }
}
