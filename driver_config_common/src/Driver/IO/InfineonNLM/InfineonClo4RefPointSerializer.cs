/*
 * Packs four CLO reference points into five bytes and unpacks them again. Each point's 6-bit dc
 * and 4-bit otc share one byte, with the dc's low nibble in the high half and the otc in the low
 * half. The dc's top two bits for all four points are gathered into a separate byte, two bits per
 * point, with point one in the lowest pair. For dc up to 63 and otc up to 15, Get4ReferencePoints
 * reverses GetFullBytesFor4RefPoints exactly.
 */
using System.Collections.Generic;
using System.Linq;

namespace driver_config_common.src.Driver.IO.InfineonNLM
{
    internal class InfineonClo4RefPointSerializer : IInfineonClo4RefPointSerializer
    {
        /// <summary>
        /// Uses the first four points of the sequence; ElementAt throws if there are fewer.
        /// </summary>
        public FourReferenceBytes GetFullBytesFor4RefPoints(IEnumerable<(uint, uint)> reference_points_4pcs)
        {
            (byte, uint) p1_ref_and_tops = GetRefByteAndTopTwoBits(reference_points_4pcs.ElementAt(0).Item1, reference_points_4pcs.ElementAt(0).Item2);
            (byte, uint) p2_ref_and_tops = GetRefByteAndTopTwoBits(reference_points_4pcs.ElementAt(1).Item1, reference_points_4pcs.ElementAt(1).Item2);
            (byte, uint) p3_ref_and_tops = GetRefByteAndTopTwoBits(reference_points_4pcs.ElementAt(2).Item1, reference_points_4pcs.ElementAt(2).Item2);
            (byte, uint) p4_ref_and_tops = GetRefByteAndTopTwoBits(reference_points_4pcs.ElementAt(3).Item1, reference_points_4pcs.ElementAt(3).Item2);
            byte[] ref_point_bytes = [p1_ref_and_tops.Item1, p2_ref_and_tops.Item1, p3_ref_and_tops.Item1, p4_ref_and_tops.Item1];
            // Example: top bits 1, 0, 2 and 3 pack to 0b11_10_00_01, which is 0xE1.
            byte tops_full_byte_4 = (byte)(p1_ref_and_tops.Item2 | (p2_ref_and_tops.Item2 << 2) | (p3_ref_and_tops.Item2 << 4) | (p4_ref_and_tops.Item2 << 6));
            return (tops_full_byte_4, ref_point_bytes);
        }
        public (uint dc, uint otc)[] Get4ReferencePoints(FourReferenceBytes ref_bytes)
        {
            (uint dc, uint otc)[] ret = new (uint dc, uint otc)[4];
            uint top_bits_for_p1 = (uint)(ref_bytes.dc_tops_byte & 0b11);
            uint top_bits_for_p2 = (uint)((ref_bytes.dc_tops_byte & 0b1100) >> 2);
            uint top_bits_for_p3 = (uint)((ref_bytes.dc_tops_byte & 0b0011_0000) >> 4);
            uint top_bits_for_p4 = (uint)((ref_bytes.dc_tops_byte & 0b1100_0000) >> 6);
            ret[0] = GetReferencePointValueFromByteAndTopTwoBits(ref_bytes.full_ref_bytes.ElementAt(0), top_bits_for_p1);
            ret[1] = GetReferencePointValueFromByteAndTopTwoBits(ref_bytes.full_ref_bytes.ElementAt(1), top_bits_for_p2);
            ret[2] = GetReferencePointValueFromByteAndTopTwoBits(ref_bytes.full_ref_bytes.ElementAt(2), top_bits_for_p3);
            ret[3] = GetReferencePointValueFromByteAndTopTwoBits(ref_bytes.full_ref_bytes.ElementAt(3), top_bits_for_p4);
            return ret;
        }
        private (byte, uint) GetRefByteAndTopTwoBits(uint dc_value, uint otc_value)
        {
            uint dc_bottom_nibble = (dc_value & 0b1111);
            uint dc_top_bits = ((dc_value >> 4) & 0b0011);
            // Example: dc 45 (0b10_1101) with otc 7 gives byte 0xD7 and top bits 2. The otc must
            // fit in four bits, or it overlaps the dc nibble.
            return ((byte)((dc_bottom_nibble << 4) | otc_value), dc_top_bits);
        }
        private (uint dc, uint otc) GetReferencePointValueFromByteAndTopTwoBits(byte ref_byte, uint dc_top_twobits)
        {
            uint dc_bottom_nibble = (uint)((ref_byte & 0b1111_0000) >> 4);
            // Example: byte 0xD7 with top bits 2 gives dc 45 and otc 7.
            uint dc = (dc_top_twobits << 4) + dc_bottom_nibble;
            uint otc = (uint)(ref_byte & 0b1111);
            return (dc, otc);
        }
    }
}
