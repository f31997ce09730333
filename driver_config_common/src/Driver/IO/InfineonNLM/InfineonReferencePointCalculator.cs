/*
 * Builds the eight CLO reference points, as (dc, otc) pairs, for a ramp. The ramp starts at a
 * given duty cycle at otc 0 and reaches the full dc of 63 at a chosen ending otc. For an ending
 * otc up to 9, the ramp is a single step. Beyond that, intermediate points are placed along a
 * straight line between the two ends. The remaining points then hold dc 63, ending at otc 15.
 */
using System;

namespace driver_config_common.src.Driver.IO.InfineonNLM
{
    internal class InfineonReferencePointCalculator : IInfineonReferencePointCalculator
    {
        private (double, double) GetLinearFunction(uint clo_end_otc, uint start_dc_value)
        {
            double start_otc_value = 0;  //According to specification
            double clo_end_otc_double = clo_end_otc;
            double start_dc_value_double = start_dc_value;
            double dc_end_value = 63;
            // These are the slope and intercept of the line through (0, start dc) and (end otc,
            // 63). With a start otc of 0, the intercept equals the start dc.
            double lin_fn_A = (dc_end_value - start_dc_value_double) / (clo_end_otc_double - start_otc_value);
            double lin_fn_B = ((clo_end_otc_double * start_dc_value_double) - (start_otc_value * dc_end_value)) / (clo_end_otc_double - start_otc_value);
            return (lin_fn_A, lin_fn_B);
        }
        public (uint dc, uint otc)[] GetPointsWhenSettingCLO_EndingPoint(uint current_start_dc_value, uint clo_end_otc_value)
        {
            if (clo_end_otc_value == 0)
            {
                throw new Exception("Not supported OTC 0 value");
            }
            (uint dc, uint otc)[] points = new (uint dc, uint otc)[8];
            points[0] = (dc: current_start_dc_value, otc: 0);
            // Example: end otc 5 with start dc 20 gives (20,0), (63,5), then (63,10) through
            // (63,15).
            if (clo_end_otc_value <= 9)
            {
                points[1] = (dc: 63, otc: clo_end_otc_value);
                points[2] = (dc: 63, otc: 10);
                points[3] = (dc: 63, otc: 11);
                points[4] = (dc: 63, otc: 12);
                points[5] = (dc: 63, otc: 13);
                points[6] = (dc: 63, otc: 14);
                points[7] = (dc: 63, otc: 15);
            }
            else
            {
                // Example: end otc 12 with start dc 21 gives three linear points, at otc 3, 6 and
                // 9 with dc 32, 42 and 53 (slope 3.5, half values rounded up). These are followed
                // by (63,12) through (63,15).
                uint linear_points_count = clo_end_otc_value - 9;
                (double lin_fn_A, double lin_fn_B) = GetLinearFunction(clo_end_otc_value, current_start_dc_value);
                for (int i = 1; i < linear_points_count + 1; ++i)
                {
                    uint x_otc = Convert.ToUInt32(Math.Round((i * ((double)clo_end_otc_value / (double)(linear_points_count + 1))), 0, MidpointRounding.AwayFromZero));
                    uint y_dc = Convert.ToUInt32(Math.Round((lin_fn_A * x_otc) + lin_fn_B, 0, MidpointRounding.AwayFromZero));
                    points[i] = new(y_dc, x_otc);
                }
                for (uint i = linear_points_count + 1; i < 8; ++i)
                {
                    // The first of these points falls on the ending otc itself, since
                    // linear_points_count + 1 + 8 equals it. GetTwoPointCLOValues looks for
                    // exactly that point.
                    points[i] = (dc: 63, otc: i + 8);
                }
            }
            return points;
        }
    }
}
