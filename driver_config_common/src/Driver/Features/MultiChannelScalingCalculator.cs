/*
 * Converts per-channel currents into a shared base current plus one byte scale per channel, and
 * back again. GetBaseCurrentAndScales divides every current by the largest one, rounds that base,
 * and maps each 0..1 ratio to a byte; GetCurrentValuesFromRawValues multiplies the base by (byte +
 * 1) / 256. For currents {100, 50} the base is 100, the ratios are 1.0 and 0.5, and the bytes are
 * 255 and 127; converting back gives 100 × 256/256 = 100 and 100 × 128/256 = 50.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace driver_config_common.src.Driver.Features
{
    public class MultiChannelScalingCalculator
    {
        private static MultiChannelCurrentScaleData_AsFloat GetBaseCurrentAndScales_Float(MultiChannelCurrentSettings settings)
        {
            var res = new MultiChannelCurrentScaleData_AsFloat();
            // Max throws on an empty current array; the largest channel always gets ratio 1.0.
            res.base_current = settings.current_values.Max();

            var scales = new List<float>();
            for (var i = 0; i < settings.current_values.Length; i++)
            {
                scales.Add(settings.current_values[i] / res.base_current);
            }

            res.scale_values = scales.ToArray();
            return res;
        }

        public static MultiChannelCurrentScaleData GetBaseCurrentAndScales(MultiChannelCurrentSettings settings)
        {
            var scale_values = new List<byte>();

            var float_values = GetBaseCurrentAndScales_Float(settings);
            // Adding 0.5 before the cast rounds a non-negative base to the nearest whole value,
            // e.g. 99.6 becomes 100.
            var base_current = (ushort)(float_values.base_current + 0.5f);
            foreach (var float_val in float_values.scale_values)
            {
                scale_values.Add(GetByteFromZeroToOneFloat(float_val));
            }

            return new MultiChannelCurrentScaleData
            {
                base_current = base_current,
                scale_values = scale_values.ToArray()
            };
        }

        private static byte GetByteFromZeroToOneFloat(float val)
        {
            // The cast truncates, so 0.5 × 255 = 127.5 becomes 127.
            return (byte)(val * 255.0f);
        }

        public static MultiChannelCurrentSettings GetCurrentValuesFromRawValues(MultiChannelCurrentScaleData data)
        {
            // Together with the division by 100 below, this gives (scale + 1) / 256, so byte 0
            // yields 1/256 of the base rather than zero.
            const float scaleFactor = 100.0f / 256.0f;

            var scale_values = new List<float>();
            foreach(var scale in data.scale_values)
            {
                float scaleFloat = Convert.ToSingle(scale + 1) * scaleFactor / 100.0f;
                scale_values.Add(data.base_current * scaleFloat);
            }

            return new MultiChannelCurrentSettings
            {
                current_values = scale_values.ToArray()
            };
        }
    }
}
