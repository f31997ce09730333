/*
 * Works out how a driver instance's current is chosen, and its value or values, from the
 * instance's flat variable dictionary. GetCurrent tests key patterns in a fixed order and returns
 * at the first match: dipswitch selection keys, then a false isetBySw, then outputCurrent, then
 * the two dual-channel key pairs. The private helpers read the four- or eight-entry dipswitch
 * tables. A null result means nothing matched.
 */
using ZalviRel.Printing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalviRel.Printing
{
    public class InstanceLabelCurrentSniffer : IInstanceLabelCurrentSniffer
    {
        public ChannelLabelCurrentValue GetCurrent(Dictionary<string, object> variables)
        {
            // When both selection keys are present, the first one wins, both for the selection
            // byte and for the choice of the four-entry table.
            bool hasDip1 = variables.ContainsKey("iset_dipswitch_iset_selection_byte");
            bool hasDip2 = variables.ContainsKey("iset_dipswitch_2_iset_selection_byte");

            // Dipswitch-type drivers have this variable, which is the key for the method
            if (hasDip1 || hasDip2)
            {
                // dip_id goes through Convert.ToByte, so a value outside 0 to 255 throws
                // OverflowException instead of falling through.
                var dip_id = hasDip1 ? variables["iset_dipswitch_iset_selection_byte"] : variables["iset_dipswitch_2_iset_selection_byte"];

                // Gerda, Harmoni and Jaspis have this variable
                // Some dipswitch-type drivers have also both the protocol-specific and the generic variable for the setup method.
                // the generic variable seems to hold the actual method.
                if (Convert.ToByte(dip_id) == 1)
                {
                    // SW method from dipswitch configuration
                    // Sw current is "outputCurrent"
                    UInt32 current_now = Convert.ToUInt32(variables["outputCurrent"]);
                    // With selection byte 1 and outputCurrent 700, the result is Method.SW with
                    // 700. Any other byte value leads to a dipswitch table instead.
                    return new(ChannelLabelCurrentValue.Method.SW, current_now);
                }
                else
                {
                    if (hasDip1)
                    {
                        // Values from dipswitch
                        return GetLabelCurrentValue2Dipswitch(variables);
                    }
                    else
                    {
                        // Only the second selection key exists here, so the eight-entry table
                        // under the iset_dipswitch_2 prefix is read.
                        return GetLabelCurrentValue3Dipswitch(variables);
                    }
                }
            }


            // General drivers

            if (variables.ContainsKey("isetBySw") && (false == (bool)variables["isetBySw"]))
            {
                // Resistor setting
                return new(ChannelLabelCurrentValue.Method.Resistance);
            }

            // Reached only when no dipswitch selection key exists and isetBySw is missing or true.
            // The (bool) cast above throws InvalidCastException if isetBySw holds a non-bool.
            if (variables.TryGetValue("outputCurrent", out var obj))
            {
                // SW method
                return new(ChannelLabelCurrentValue.Method.SW, Convert.ToUInt32(obj));
            }
            // The _3 pair is checked before the _2 pair, so if both exist the _3 values win. Each
            // pair needs both of its keys.
            if (variables.TryGetValue("DualDrivingCurrent_3_outputCurrent_1", out var obj1) &&
                variables.TryGetValue("DualDrivingCurrent_3_outputCurrent_2", out var obj2))
            {
                // Dual channel
                return new(ChannelLabelCurrentValue.Method.DualChannelSw, Convert.ToUInt32(obj1), Convert.ToUInt32(obj2));
            }
            if (variables.TryGetValue("DualDrivingCurrent_2_outputCurrent_1", out var obj1_2) &&
                variables.TryGetValue("DualDrivingCurrent_2_outputCurrent_2", out var obj2_2))
            {
                // Dual channel
                return new(ChannelLabelCurrentValue.Method.DualChannelSw, Convert.ToUInt32(obj1_2), Convert.ToUInt32(obj2_2));
            }
            return null;
        }

        /// <summary>
        /// A missing table key throws KeyNotFoundException, and a negative or oversized value makes
        /// Convert.ToUInt32 throw OverflowException.
        /// </summary>
        private ChannelLabelCurrentValue GetLabelCurrentValue2Dipswitch(Dictionary<string, object> variables)
        {
            var setting0 = Convert.ToUInt32(variables["iset_dipswitch_dipswitch_0_current"]);
            var setting1 = Convert.ToUInt32(variables["iset_dipswitch_dipswitch_1_current"]);
            var setting2 = Convert.ToUInt32(variables["iset_dipswitch_dipswitch_2_current"]);
            var setting3 = Convert.ToUInt32(variables["iset_dipswitch_dipswitch_3_current"]);
            return new(ChannelLabelCurrentValue.Method.Dipswitch, setting0, setting1, setting2, setting3);
        }

        /// <summary>
        /// Works like the four-entry reader, but with the iset_dipswitch_2 prefix and entries 0 to
        /// 7.
        /// </summary>
        private ChannelLabelCurrentValue GetLabelCurrentValue3Dipswitch(Dictionary<string, object> variables)
        {
            var setting0 = Convert.ToUInt32(variables["iset_dipswitch_2_dipswitch_0_current"]);
            var setting1 = Convert.ToUInt32(variables["iset_dipswitch_2_dipswitch_1_current"]);
            var setting2 = Convert.ToUInt32(variables["iset_dipswitch_2_dipswitch_2_current"]);
            var setting3 = Convert.ToUInt32(variables["iset_dipswitch_2_dipswitch_3_current"]);
            var setting4 = Convert.ToUInt32(variables["iset_dipswitch_2_dipswitch_4_current"]);
            var setting5 = Convert.ToUInt32(variables["iset_dipswitch_2_dipswitch_5_current"]);
            var setting6 = Convert.ToUInt32(variables["iset_dipswitch_2_dipswitch_6_current"]);
            var setting7 = Convert.ToUInt32(variables["iset_dipswitch_2_dipswitch_7_current"]);
            return new(ChannelLabelCurrentValue.Method.Dipswitch, setting0, setting1, setting2, setting3, setting4, setting5, setting6, setting7);
        }
    }
}
