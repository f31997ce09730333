/*
 * Moves a fixed set of device options (set mode, NTC, switch control, one-address mode) between an
 * instance config and device memory in both directions. GroupsEnabled turns the device's group
 * names into flags that choose which branch runs. For the non-multifunction groups, the funcByte
 * given to the constructor chooses between the E2 byte at address 0x33 and the function byte.
 * INonScriptedSettings hides the transport: one implementation goes through named mapped
 * parameters, the other through DALI memory bank 5 and E2. loadNonScriptedParameters copies device
 * bits into config values and reports whether the stored set mode is recognized.
 * writeNonScriptedParameters does the reverse, unlocking bank 5 around writes to it.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.Parameters;
using driver_config_common.src.DriverInterfaces.DALI;

namespace driver_config_common.src.Driver.IO
{
    public class NonScriptedExecutor
    {
        /// <summary>
        /// Each flag is true only when group_names contains that exact, case-sensitive name, and
        /// absent names leave it false. Either of the two switch-control names sets SwitchControl.
        /// The sequence is enumerated up to six times, once per Any call.
        /// </summary>
        public class GroupsEnabled
        {
            public bool NormalMultifunction { get; }
            public bool DirectControlMultifunction { get; }
            public bool SwitchControl { get; }
            public bool NTC { get; }
            public bool MultiChannelSignificant { get; }

            public GroupsEnabled(IEnumerable<string> group_names)
            {
                if(group_names.Any(g => g == "Multifunction"))
                {
                    NormalMultifunction = true;
                }

                if (group_names.Any(g => g == "Multifunction_with_DirectControl"))
                {
                    DirectControlMultifunction = true;
                }

                if (group_names.Any(g => g == "SwitchControl") || group_names.Any(g => g == "SwitchControlWithPowerOnLastLevel"))
                {
                    SwitchControl = true;
                }

                if (group_names.Any(g => g == "NTC"))
                {
                    NTC = true;
                }

                if(group_names.Any(g => g == "MultiChannelSignificant"))
                {
                    MultiChannelSignificant = true;
                }
            }
        }

        /// <summary>
        /// Transport for the values NonScriptedExecutor needs: the function byte, the set-mode
        /// byte, the bank 5 lock, and raw E2 bytes by address.
        /// </summary>
        public interface INonScriptedSettings
        {
            byte ReadFuncByte();
            byte ReadISetMode();
            void WriteISetMode(byte iSetModeByte);
            void WriteLockDaliBank5(bool locked);
            void WriteFuncByte(byte value);
            byte ReadE2(byte memoryAddress);
            void WriteE2(byte memoryAddress, byte data);
        }
        /// <summary>
        /// Maps each operation to a named parameter of the mapped-parameter operator. Its E2
        /// methods throw NotSupportedException, which the executor reaches only on the funcByte
        /// 0x01 paths.
        /// </summary>
        public class NFCNonScriptedSettings : INonScriptedSettings
        {
            private readonly IMappedParameterOperator mappedParameterOperator;

            public NFCNonScriptedSettings(IMappedParameterOperator mpop)
            {
                mappedParameterOperator = mpop;
            }

            public byte ReadFuncByte()
            {
                // Convert.ToByte throws if the value read is not convertible or lies outside
                // 0..255.
                return Convert.ToByte(mappedParameterOperator.Read(new string[] { "PARAM_FUNCBYTE"}, false));
            }

            public byte ReadISetMode()
            {
                return Convert.ToByte(mappedParameterOperator.Read(new string[] { "PARAM_ISET_MODE"}, false));
            }

            public void WriteISetMode(byte iSetModeByte)
            {
                mappedParameterOperator.Write(new string[] { "PARAM_ISET_MODE" }, iSetModeByte, false);
            }

            /// <summary>
            /// 0xFE locks and 0x55 unlocks, the same bytes the DALI transport writes to bank 5
            /// offset 2.
            /// </summary>
            public void WriteLockDaliBank5(bool locked)
            {
                byte b;
                if (locked)
                {
                    b = 0xFE;
                }
                else
                {
                    b = 0x55;
                }

                mappedParameterOperator.Write(new string[] { "PARAM_BANK5_LOCK" }, b, false);
            }

            public void WriteFuncByte(byte value)
            {
                mappedParameterOperator.Write(new string[] { "PARAM_FUNCBYTE" }, value, false);
            }

            public byte ReadE2(byte memoryAddress)
            {
                throw new NotSupportedException();
            }

            public void WriteE2(byte memoryAddress, byte data)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Uses bank 5 of the endpoint: offset 2 holds the lock, offset 3 the function byte and
        /// offset 7 the set mode. E2 calls pass through by address.
        /// </summary>
        public class DaliNonScriptedSettings : INonScriptedSettings
        {
            private readonly IDaliEndpoint endPoint;

            public DaliNonScriptedSettings(IDaliEndpoint daliEndpoint)
            {
                endPoint = daliEndpoint;
            }

            public byte ReadFuncByte()
            {
                return endPoint.ReadMemory(5, 3);
            }

            public byte ReadISetMode()
            {
                return endPoint.ReadMemory(5, 7);
            }

            public void WriteISetMode(byte iSetModeByte)
            {
                endPoint.WriteMemory(5, 7, iSetModeByte);
            }

            public void WriteLockDaliBank5(bool locked)
            {
                byte b;
                if (locked)
                {
                    b = 0xFE;
                }
                else
                {
                    b = 0x55;
                }

                endPoint.WriteMemory(5, 2, b);
            }

            public void WriteFuncByte(byte value)
            {
                endPoint.WriteMemory(5, 3, value);
            }

            public byte ReadE2(byte memoryAddress)
            {
                return endPoint.ReadE2(memoryAddress);
            }

            public void WriteE2(byte memoryAddress, byte data)
            {
                endPoint.WriteE2(memoryAddress, data);
            }
        }

        private readonly GroupsEnabled groups;
        /// <summary>
        /// Selects where non-multifunction options live: 0x01 means E2 byte 0x33 and 0x02 means the
        /// function byte. Any other value makes load and write skip those options.
        /// </summary>
        private readonly byte funcByte;
        /// <summary>
        /// Handed to SetValueWithVariableMod when a write forces dependent config values.
        /// </summary>
        private readonly ParameterLinkParser variableModifierParser;
        private readonly INonScriptedSettings settings;

        /// <summary>
        /// funcByte is stored as given and is not read from settings. Load and write branch on this
        /// stored value, while the device's current function byte is read through settings when it
        /// is needed.
        /// </summary>
        public NonScriptedExecutor(GroupsEnabled groups_, byte funcByte_, ParameterLinkParser variableModifierParser_, INonScriptedSettings set)
        {
            groups = groups_;
            funcByte = funcByte_;
            variableModifierParser = variableModifierParser_;
            settings = set;
        }

        /// <summary>
        /// Maps the device set-mode byte to config flags and returns true when the byte matches no
        /// known mode. Checks run in the order 0x04, 0x02, 0x01, then the config default, so a
        /// default equal to one of those three never reaches its own branch. Example: 0x02 gives
        /// isetBySw true and ntcEnabled true. A byte of 0x08 with default 0x00 counts as an
        /// incompatibility and clears all flags. simpleControl is touched only when support_dirctrl
        /// is true.
        /// </summary>
        private bool _ReadMultifuncParams(IInstanceConfig instanceConfig, bool support_dirctrl)
        {
            bool deviceHasMultifunctionIncompatibility = false;
            byte defaultSetMode;
            try
            {
                // GetByteValue is called with true as its second argument. Any exception it
                // throws, including for a missing value, is rethrown as a plain Exception with a
                // fixed message.
                defaultSetMode = instanceConfig.GetByteValue("_defaultConnectorMode", true);
            }
            catch (Exception)
            {
                throw new Exception("multifunction device has no _defaultConnectorMode!");
            }

            // The device is read only after the default was found, so a config without a default
            // fails before any device access.
            byte isetmode = settings.ReadISetMode();
            // 0x04 is the direct-control mode: simpleControl and isetBySw true, NTC off.
            if (isetmode == 0x04)
            {
                if (support_dirctrl)
                {
                    instanceConfig.SetValue("simpleControl", true);
                }
                instanceConfig.SetValue("isetBySw", true);
                instanceConfig.SetValue("ntcEnabled", false);
            }
            else if (isetmode == 0x02)
            {
                if (support_dirctrl)
                {
                    instanceConfig.SetValue("simpleControl", false);
                }
                instanceConfig.SetValue("isetBySw", true);
                instanceConfig.SetValue("ntcEnabled", true);
            }
            else if (isetmode == 0x01)
            {
                if (support_dirctrl)
                {
                    instanceConfig.SetValue("simpleControl", false);
                }
                instanceConfig.SetValue("isetBySw", true);
                instanceConfig.SetValue("ntcEnabled", false);
            }
            else if (isetmode == defaultSetMode)
            {
                if (support_dirctrl)
                {
                    instanceConfig.SetValue("simpleControl", false);
                }
                instanceConfig.SetValue("isetBySw", false);
                instanceConfig.SetValue("ntcEnabled", false);
            }
            else
            {
                // An unknown mode clears the flags as the default does. The caller turns the true
                // result into Incompatible.
                deviceHasMultifunctionIncompatibility = true;

                if (support_dirctrl)
                {
                    instanceConfig.SetValue("simpleControl", false);
                }
                instanceConfig.SetValue("isetBySw", false);
                instanceConfig.SetValue("ntcEnabled", false);
            }

            // Only bit 0x20 of the function byte is used. For example, 0x25 gives
            // switchControlEnabled true and 0x05 gives false.
            if (groups.SwitchControl)
            {
                byte func = settings.ReadFuncByte();
                instanceConfig.SetValue("switchControlEnabled", ((func & 0x20) > 0));
            }
            return deviceHasMultifunctionIncompatibility;
        }

        /// <summary>
        /// Multifunction groups take precedence, NormalMultifunction over
        /// DirectControlMultifunction, and only they can return Incompatible. Otherwise, if any of
        /// the other three groups is set, funcByte picks the source byte. Every other path returns
        /// Compatible, including when no group matches, without touching the config.
        /// </summary>
        public ConnectorModeState loadNonScriptedParameters(IInstanceConfig instanceConfig)
        {

            if (groups.NormalMultifunction)
            {
                if(_ReadMultifuncParams(instanceConfig, false))
                {
                    return ConnectorModeState.Incompatible;
                }
            }
            else if(groups.DirectControlMultifunction)
            {
                if(_ReadMultifuncParams(instanceConfig, true))
                {
                    return ConnectorModeState.Incompatible;
                }
            }
            else if (groups.SwitchControl || groups.NTC || groups.MultiChannelSignificant)
            {
                if (funcByte == 0x01)
                {
                    // In E2 byte 0x33, bit 0x04 clear means one-address mode, bit 0x10 is NTC and
                    // bit 0x20 is switch control. Example: 0x34 gives oneAddressMode false, NTC
                    // true and switch control true. oneAddressMode is set whatever the group flags
                    // are.
                    byte e2_51 = settings.ReadE2(0x33);
                    instanceConfig.SetValue("oneAddressMode", ((e2_51 & 0x04) <= 0));
                    if (groups.NTC)
                    {
                        instanceConfig.SetValue("ntcEnabled", ((e2_51 & 0x10) > 0));
                    }
                    if (groups.SwitchControl)
                    {
                        instanceConfig.SetValue("switchControlEnabled", ((e2_51 & 0x20) > 0));
                    }
                }
                else if (funcByte == 0x02)
                {
                    // In the function byte NTC is bit 0x08 and switch control is bit 0x20.
                    // One-address mode is not read on this path.
                    byte func = settings.ReadFuncByte();
                    if (groups.NTC)
                    {
                        instanceConfig.SetValue("ntcEnabled", ((func & 0x08) > 0));
                    }
                    if (groups.SwitchControl)
                    {
                        instanceConfig.SetValue("switchControlEnabled", ((func & 0x20) > 0));
                    }
                }
            }
            return ConnectorModeState.Compatible;
        }

        /// <summary>
        /// Derives the set mode from the config, with priority NTC, then simpleControl, then
        /// isetBySw, then default. It also forces the dependent variables to consistent values.
        /// Bank 5 is unlocked before the writes and relocked afterwards, also when a write or the
        /// config fails part way through.
        /// </summary>
        private void _WriteMultiFunction(IInstanceConfig instanceConfig, bool support_dirctrl)
        {
            // The unlock comes before the config read, so a config without a default still costs
            // one unlock write and one lock write.
            settings.WriteLockDaliBank5(false);
            try
            {
                byte defaultSetMode = 0;
                try
                {
                    defaultSetMode = instanceConfig.GetByteValue("_defaultConnectorMode", true);
                }
                catch (Exception)
                {
                    throw new Exception("multifunction device has no _defaultConnectorMode!");
                }

                // Each branch forces the flags that conflict with the chosen mode. The last
                // argument to SetValueWithVariableMod is true in these three branches and false
                // only in the default branch.
                if (instanceConfig.GetBoolValue("ntcEnabled"))
                {
                    defaultSetMode = 0x02;
                    if(support_dirctrl)
                    {
                        instanceConfig.SetValueWithVariableMod(variableModifierParser, "simpleControl", false, true);
                    }
                    instanceConfig.SetValueWithVariableMod(variableModifierParser, "isetBySw", true, true);
                }
                else if (support_dirctrl && instanceConfig.GetBoolValue("simpleControl"))
                {
                    defaultSetMode = 0x04;
                    instanceConfig.SetValueWithVariableMod(variableModifierParser, "ntcEnabled", false, true);
                    instanceConfig.SetValueWithVariableMod(variableModifierParser, "isetBySw", true, true);
                }
                else if (instanceConfig.GetBoolValue("isetBySw"))
                {
                    defaultSetMode = 0x01;
                    if(support_dirctrl)
                    {
                        instanceConfig.SetValueWithVariableMod(variableModifierParser, "simpleControl", false, true);
                    }
                    instanceConfig.SetValueWithVariableMod(variableModifierParser, "ntcEnabled", false, true);
                }
                else
                {
                    // With no option set, the configured default is written unchanged and isetBySw
                    // is not touched.
                    if(support_dirctrl)
                    {
                        instanceConfig.SetValueWithVariableMod(variableModifierParser, "simpleControl", false, false);
                    }
                    instanceConfig.SetValueWithVariableMod(variableModifierParser, "ntcEnabled", false, false);
                }
                // Example: ntcEnabled true writes 0x02 even when simpleControl is also true,
                // because NTC is checked first.
                settings.WriteISetMode(defaultSetMode);


                if (groups.SwitchControl)
                {
                    // The read-modify-write keeps every bit except 0x20. 0xDF clears just that
                    // bit, so 0x25 becomes 0x05.
                    byte func = settings.ReadFuncByte();
                    if (instanceConfig.GetBoolValue("switchControlEnabled"))
                    {
                        func |= 0x20;
                    }
                    else
                    {
                        func &= 0xDF;
                    }

                    settings.WriteFuncByte(func);
                }
            }
            finally
            {
                settings.WriteLockDaliBank5(true);
            }
        }

        /// <summary>
        /// Mirrors loadNonScriptedParameters with the same precedence. A multifunction group
        /// handles the write and returns; otherwise funcByte picks the E2 byte or the function
        /// byte. Bits not owned by an enabled group are carried over from the value read back.
        /// </summary>
        public void writeNonScriptedParameters(IInstanceConfig instanceConfig) { 
            if(groups.NormalMultifunction)
            {
                _WriteMultiFunction(instanceConfig, false);
                return;
            }

            if(groups.DirectControlMultifunction)
            {
                _WriteMultiFunction(instanceConfig, true);
                return;
            }

            if (groups.SwitchControl || groups.NTC || groups.MultiChannelSignificant)
            {
                if (funcByte == 0x01)
                {
                    // Read-modify-write of E2 byte 0x33 without any bank 5 unlock. oneAddressMode
                    // is always applied, inverted, so true clears 0x04. Example with both groups
                    // enabled: reading 0x00 with switch control on, NTC off and oneAddressMode
                    // false gives 0x24.
                    byte e2_51 = settings.ReadE2(0x33);
                    if (groups.SwitchControl)
                    {
                        if (instanceConfig.GetBoolValue("switchControlEnabled"))
                        {
                            e2_51 = (byte)(e2_51 | 0x20);
                        }
                        else
                        {
                            // ~(0x20) is an int, so the result is cast back to byte after clearing
                            // only bit 0x20.
                            e2_51 = (byte)(e2_51 & (~(0x20)));
                        }
                    }
                    if (groups.NTC)
                    {
                        if (instanceConfig.GetBoolValue("ntcEnabled"))
                        {
                            e2_51 = (byte)(e2_51 | 0x10);
                        }
                        else
                        {
                            e2_51 = (byte)(e2_51 & (~(0x10)));
                        }
                    }
                    if (instanceConfig.GetBoolValue("oneAddressMode"))
                    {
                        e2_51 = (byte)(e2_51 & (~(0x04)));
                    }
                    else
                    {
                        e2_51 = (byte)(e2_51 | 0x04);
                    }
                    settings.WriteE2(0x33, e2_51);
                }
                else if (funcByte == 0x02)
                {
                    // Bank 5 is unlocked for the read-modify-write of the function byte and locked
                    // again after the write.
                    settings.WriteLockDaliBank5(false);
                    byte func = settings.ReadFuncByte();
                    if (groups.SwitchControl)
                    {
                        if (instanceConfig.GetBoolValue("switchControlEnabled"))
                        {
                            func = (byte)(func | 0x20);
                        }
                        else
                        {
                            func = (byte)(func & (~(0x20)));
                        }
                    }
                    if (groups.NTC)
                    {
                        if (instanceConfig.GetBoolValue("ntcEnabled"))
                        {
                            // NTC is bit 0x08 here but 0x10 in the E2 byte, matching the bits the
                            // load path reads.
                            func = (byte)(func | 0x08);
                        }
                        else
                        {
                            func = (byte)(func & (~(0x08)));
                        }
                    }
                    settings.WriteFuncByte(func);

                    settings.WriteLockDaliBank5(true);
                }
            }
        }

        /// <summary>
        /// Applies the same test GroupsEnabled uses for SwitchControl, without building an
        /// executor.
        /// </summary>
        public static bool CurrentDeviceSupportsSwitchControl(IEnumerable<string> groups)
        {
            return (groups.Any(g => g == "SwitchControl") || groups.Any(g => g == "SwitchControlWithPowerOnLastLevel"));
        }
    }
}
