/*
 * Translates named driver parameters to and from byte offsets in the NFC memory buffer of an
 * Infineon NLM device, using a static table of offsets. Write handles the two-point CLO pair
 * first: the CLO byte calculator encodes it into eight reference bytes and two top-bits bytes.
 * Write then handles the remaining ids one by one, and among them only outputCurrent is
 * understood. Read decodes each requested id. It converts output current from its stored duty
 * cycle, CLO settings from the reference bytes, and the operating-time counter from packed
 * nibbles. For ids it does not know, it returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using driver_config_common.src.DriverInterfaces.NFC;
using NLog;

namespace driver_config_common.src.Driver.IO.InfineonNLM
{
    public class InfineonNLMNFCMapper
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private readonly IInfineonCLOByteCalculator cloByteCalculator;
        internal InfineonNLMNFCMapper(IInfineonCLOByteCalculator cloByteCalculator)
        {
            this.cloByteCalculator = cloByteCalculator;
        }
        /// <summary>
        /// These are offsets within the NFC buffer. Reference points one to four sit at 8–11 and
        /// points five to eight at 4–7, so the order on the device differs from the point order.
        /// </summary>
        private static readonly Dictionary<string, uint> map = new()
        {
            {"CLO_DC1_2_3_4_TopBitsByte", 0},
            {"CLO_DC5_6_7_8_TopBitsByte", 1},
            {"NLM_CurrentDutyCycle", 2},
            {"CLO_RefPoint1_Byte", 8},
            {"CLO_RefPoint2_Byte", 9},
            {"CLO_RefPoint3_Byte", 10},
            {"CLO_RefPoint4_Byte", 11},
            {"CLO_RefPoint5_Byte", 4},
            {"CLO_RefPoint6_Byte", 5},
            {"CLO_RefPoint7_Byte", 6},
            {"CLO_RefPoint8_Byte", 7},
            {"oemGtin", 16},
            {"oemIdNumber", 22},
            {"NLM_IMax", 30},
            {"NLM_IMaxDutyCycle", 31},
            {"NLM_IMin", 33},
            {"NLM_IMinDutyCycle", 34},
            {"NLM_OTC_OnOffCount", 38},
            { "NLM_OTC_D0_D3", 40 },
            { "NLM_OTC_D4_D7", 41 },
            { "NLM_OTC_D8_D11", 42 },
            { "NLM_OTC_D12_D15", 43 },
            {"NLM_PWMPeriod", 46 }
        };
        public bool Write(INFCBuffer b, Dictionary<string, object> paramVariables)
        {
            // The CLO pair is written only when both ids are present; with just one of them,
            // neither is written. Both ids are excluded from the loop below in every case.
            if (paramVariables.TryGetValue("CLO_NLM_DC1", out object dc_value) && paramVariables.TryGetValue("CLO_NLM_OTC2", out object clo_end))
            {
                uint dc1 = Convert.ToUInt32(dc_value);
                uint otc_end = Convert.ToUInt32(clo_end);
                WriteCLOSettings(b, dc1, otc_end);
            }
            // Any id other than outputCurrent makes WriteParameter fail. The whole write then
            // reports false, although ids enumerated earlier are already in the buffer.
            foreach (KeyValuePair<string, object> keyValuePair in paramVariables.Where(a => a.Key != "CLO_NLM_DC1" && a.Key != "CLO_NLM_OTC2"))
            {
                if (!WriteParameter(b, keyValuePair.Key, keyValuePair.Value))
                {
                    return false;
                }
            }
            return true;
        }
        private bool WriteParameter(INFCBuffer b, string id, object value)
        {
            // outputCurrent is the only id written here. It is stored as a duty cycle derived from
            // the device's IMin and IMax calibration pairs.
            if (id == "outputCurrent")
            {
                _ = b.ReadMemory16(map["NLM_PWMPeriod"]);
                // IMin and IMax are stored in units of ten, so a stored 50 means 500.
                UInt32 currentMax = 10u * b.ReadMemory(map["NLM_IMax"]);
                UInt32 currentMaxDutyCycle = b.ReadMemory16(map["NLM_IMaxDutyCycle"]);
                UInt32 currentMin = 10u * b.ReadMemory(map["NLM_IMin"]);
                UInt32 currentMinDutyCycle = b.ReadMemory16(map["NLM_IMinDutyCycle"]);
                UInt32 currentDesired = Convert.ToUInt32(value);
                // Linear interpolation between the (IMin, IMin duty cycle) and (IMax, IMax duty
                // cycle) pairs, extended below IMin and truncated by the cast. Example: IMin 100,
                // IMax 500, duty cycles 1000 and 5000, desired 300 gives 3000 and 50 gives 500.
                UInt16 currentDutyCycle = (UInt16)((((float)currentDesired - currentMin) / (currentMax - currentMin)) * (currentMaxDutyCycle - currentMinDutyCycle) + currentMinDutyCycle);
                b.WriteMemory16(map["NLM_CurrentDutyCycle"], currentDutyCycle);
            }
            else
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads the two top-bits bytes and the eight reference bytes in point order from their
        /// mapped offsets, then decodes them into the start dc and the ending otc.
        /// </summary>
        private (uint dc, uint otc) GetCurrentCLOSettings(INFCBuffer b)
        {
            byte top_two_bits_1_to_4 = b.ReadMemory(map["CLO_DC1_2_3_4_TopBitsByte"]);
            byte top_two_bits_5_to_8 = b.ReadMemory(map["CLO_DC5_6_7_8_TopBitsByte"]);
            byte[] byte_array = new byte[]{
                b.ReadMemory(map["CLO_RefPoint1_Byte"]),
                b.ReadMemory(map["CLO_RefPoint2_Byte"]),
                b.ReadMemory(map["CLO_RefPoint3_Byte"]),
                b.ReadMemory(map["CLO_RefPoint4_Byte"]),
                b.ReadMemory(map["CLO_RefPoint5_Byte"]),
                b.ReadMemory(map["CLO_RefPoint6_Byte"]),
                b.ReadMemory(map["CLO_RefPoint7_Byte"]),
                b.ReadMemory(map["CLO_RefPoint8_Byte"])
            };
            InfineonRefPointBytes bytes = new(top_two_bits_1_to_4, top_two_bits_5_to_8, byte_array);
            return cloByteCalculator.GetTwoPointCLOValues(bytes);
        }
        /// <summary>
        /// Writes the eight reference bytes in point order to their mapped offsets, then writes the
        /// two top-bits bytes.
        /// </summary>
        private void WriteCLOSettings(INFCBuffer b, uint dc_value, uint otc_end)
        {
            InfineonRefPointBytes bytes = cloByteCalculator.GetRefPointBytesForTwoPointCLO(dc_value, otc_end);
            b.WriteMemory(map["CLO_RefPoint1_Byte"], bytes.ref_point_bytes.ElementAt(0));
            b.WriteMemory(map["CLO_RefPoint2_Byte"], bytes.ref_point_bytes.ElementAt(1));
            b.WriteMemory(map["CLO_RefPoint3_Byte"], bytes.ref_point_bytes.ElementAt(2));
            b.WriteMemory(map["CLO_RefPoint4_Byte"], bytes.ref_point_bytes.ElementAt(3));
            b.WriteMemory(map["CLO_RefPoint5_Byte"], bytes.ref_point_bytes.ElementAt(4));
            b.WriteMemory(map["CLO_RefPoint6_Byte"], bytes.ref_point_bytes.ElementAt(5));
            b.WriteMemory(map["CLO_RefPoint7_Byte"], bytes.ref_point_bytes.ElementAt(6));
            b.WriteMemory(map["CLO_RefPoint8_Byte"], bytes.ref_point_bytes.ElementAt(7));
            b.WriteMemory(map["CLO_DC1_2_3_4_TopBitsByte"], bytes.duty_cycle_1_to_4);
            b.WriteMemory(map["CLO_DC5_6_7_8_TopBitsByte"], bytes.duty_cycle_5_to_8);
        }
        /// <summary>
        /// Returns one entry per requested id, with null for ids not handled below. A repeated id
        /// makes Add throw.
        /// </summary>
        public Dictionary<string, object> Read(INFCBuffer b, IEnumerable<string> paramVariables)
        {
            Dictionary<string, object> dict = [];
            foreach (string id in paramVariables)
            {
                object value = null;
                switch (id)
                {
                    case "outputCurrent":
                        _ = b.ReadMemory16(map["NLM_PWMPeriod"]);
                        UInt32 currentMax = 10u * b.ReadMemory(map["NLM_IMax"]);
                        UInt32 currentMaxDutyCycle = b.ReadMemory16(map["NLM_IMaxDutyCycle"]);
                        UInt32 currentMin = 10u * b.ReadMemory(map["NLM_IMin"]);
                        UInt32 currentMinDutyCycle = b.ReadMemory16(map["NLM_IMinDutyCycle"]);
                        UInt32 currentDutyCycle = b.ReadMemory16(map["NLM_CurrentDutyCycle"]);
                        // This inverts the write interpolation and rounds by adding 0.5 before
                        // truncating. Example: IMin 100, IMax 500 and duty cycles 1000 and 5000
                        // with a stored 3000 give 300.
                        value = (Int32)((((float)currentDutyCycle - currentMinDutyCycle) / (currentMaxDutyCycle - currentMinDutyCycle)) * (currentMax - currentMin) + currentMin + 0.5f);
                        break;
                    // Each CLO id reads and decodes all ten CLO bytes again.
                    case "CLO_NLM_DC1":
                        value = GetCurrentCLOSettings(b).dc;
                        break;
                    case "CLO_NLM_OTC2":
                        value = GetCurrentCLOSettings(b).otc;
                        break;
                    case "smart_NLM_OTC_OnOffCount":
                        value = b.ReadMemory16(map["NLM_OTC_OnOffCount"]);
                        break;
                    case "smart_NLM_OTC_h":
                        byte full_byte_0 = b.ReadMemory(map["NLM_OTC_D0_D3"]);
                        byte full_byte_1 = b.ReadMemory(map["NLM_OTC_D4_D7"]);
                        byte full_byte_2 = b.ReadMemory(map["NLM_OTC_D8_D11"]);
                        byte full_byte_3 = b.ReadMemory(map["NLM_OTC_D12_D15"]);
                        byte otc_0 = GetOTCNibble(full_byte_0);
                        byte otc_1 = GetOTCNibble(full_byte_1);
                        byte otc_2 = GetOTCNibble(full_byte_2);
                        byte otc_3 = GetOTCNibble(full_byte_3);
                        // The four 4-bit values form a 16-bit count, least significant first,
                        // which is then multiplied by 4 as a long. Example: nibbles 1, 2, 0 and 0
                        // give 0x21 = 33, so the value is 132.
                        value = (otc_0 | (otc_1 << 4) | (otc_2 << 8) | (otc_3 << 12)) * 4L;
                        break;
                    case "NLM_IMax":
                    case "NLM_IMin":
                    {
                        // Returns the raw stored byte, without the factor of ten applied in the
                        // output current conversion.
                        value = b.ReadMemory(map[id]);
                        break;
                    }
                    case "NLM_PWMPeriod":
                    case "NLM_CurrentDutyCycle":
                    case "NLM_IMaxDutyCycle":
                    case "NLM_IMinDutyCycle":
                    {
                        value = b.ReadMemory16(map[id]);
                        break;
                    }
                    case "oemGtin":
                    {
                        // Reads 6 bytes from offset 16. The id number below reads 8 bytes from
                        // offset 22, ending where NLM_IMax begins at 30.
                        value = b.ReadMemoryULong(map[id], 6);
                        break;
                    }
                    case "oemIdNumber":
                    {
                        value = b.ReadMemoryULong(map[id], 8);
                        break;
                    }
                }
                dict.Add(id, value);
            }
            return dict;
        }
        /// <summary>
        /// Rebuilds a 4-bit value from a byte whose bits 5–7 hold value bits 1–3 and whose bit 3
        /// holds value bit 0. Example: 0xA8 (1010_1000) gives 0b1010 | 1 = 0b1011, which is 11.
        /// </summary>
        private byte GetOTCNibble(byte full_byte)
        {
            return (byte)(((full_byte >> 4) & 0b1110) | ((full_byte & 0b1000) >> 3));
        }
    }
}
