/*
 * Converts between a two-point CLO setting (a start duty cycle and an ending OTC value) and the
 * raw bytes stored for eight CLO reference points. Encoding asks the reference point calculator
 * for eight (dc, otc) points and hands them to the serializer. Decoding lets the serializer unpack
 * the bytes into points. It then reads the start dc from the first point and the ending otc from
 * the first point whose dc is 63.
 */
using System.Collections.Generic;

namespace driver_config_common.src.Driver.IO.InfineonNLM
{
    /// <summary>
    /// The mapper fills this with two top-bits bytes and eight reference bytes, ordered from point
    /// one to point eight.
    /// </summary>
    internal readonly struct InfineonRefPointBytes(byte duty_cycle_1_to_4, byte duty_cycle_5_to_8, IEnumerable<byte> ref_point_bytes)
    {
        public readonly byte duty_cycle_1_to_4 = duty_cycle_1_to_4;  //Duty_cycle is really 6_bits split into two_bit and 4_LSB
        public readonly byte duty_cycle_5_to_8 = duty_cycle_5_to_8;
        public readonly IEnumerable<byte> ref_point_bytes = ref_point_bytes;
    }
    internal class InfineonCLOByteCalculator : IInfineonCLOByteCalculator
    {
        private readonly IInfineonReferencePointCalculator referencePointCalculator;
        private readonly IAllCloRefPointSerializer refPointSerializer;
        public InfineonCLOByteCalculator(IInfineonReferencePointCalculator referencePointCalculator, IAllCloRefPointSerializer refPointSerializer)
        {
            this.referencePointCalculator = referencePointCalculator;
            this.refPointSerializer = refPointSerializer;
        }
        public (uint dc, uint otc) GetTwoPointCLOValues(InfineonRefPointBytes bytes)
        {
            List<(uint, uint)> points = refPointSerializer.GetReferencePointValues(bytes);
            (uint, uint) start_ref_point = points[0];
            // A dc of 63 marks the end of the ramp, which is how the reference point calculator
            // fills it in.
            int otc_15_point_index = points.FindIndex(a => a.Item1 == 63);
            if (otc_15_point_index == -1) //Not possible to calculate value
            {
                return new(start_ref_point.Item1, 15);
            }
            if (otc_15_point_index == 0)
            {
                return new(start_ref_point.Item1, 3);
            }
            // Example: points (20,0), (63,5), (63,10)… give (20, 5).
            return new(start_ref_point.Item1, points[otc_15_point_index].Item2);
        }
        public InfineonRefPointBytes GetRefPointBytesForTwoPointCLO(uint dc, uint otc)
        {
            (uint dc, uint otc)[] points = referencePointCalculator.GetPointsWhenSettingCLO_EndingPoint(dc, otc);
            return refPointSerializer.GetReferencePointBytes(points);
        }
    }
}
