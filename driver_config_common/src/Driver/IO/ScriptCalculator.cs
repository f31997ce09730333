/*
 * Runs named arithmetic and byte-conversion operations on values held in an instance
 * configuration. Calculate takes an operation array: the first element picks the handler and the
 * remaining elements are passed on as its arguments. Each handler reads its inputs from the config
 * by identifier, computes a result and writes it back under a target identifier, which is either a
 * fixed-position argument or the last one. The byte handlers share GetBytes and GetUInt64, which
 * copy a stored byte array and read part of it as an unsigned 64-bit value in BitConverter byte
 * order. The integer handlers log failed conversions through the shared static logger and rethrow
 * them.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.Features;
using NLog;

namespace driver_config_common.src.Driver.IO
{
    public class ScriptCalculator
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The array must hold at least the name, or operation[0] throws IndexOutOfRangeException
        /// before dispatch. Arguments are passed on without a count check here, so too few
        /// arguments show up as an index exception inside the handler.
        /// </summary>
        public void Calculate(IInstanceConfig config, string[] operation) 
        {
            var opname = operation[0];
            var arguments = operation.Skip(1).ToArray();

            switch (opname)
            {
                case "DualDrivingCurrentScaling_ToCurrentValues":
                    CDualDrivingCurrentScaling_ToCurrentValues(config, arguments);
                    break;
                case "DualDrivingCurrentScaling_FromCurrentValues":
                    CDualDrivingCurrentScaling_FromCurrentValues(config, arguments);
                    break;
                case "SumDouble":
                    CSumDouble(config, arguments);
                    break;
                case "SumInteger":
                    CSumInteger(config, arguments);
                    break;
                case "SubtractInteger":
                    CSubtractInteger(config, arguments);
                    break;
                case "MultiplyWithPowerOfTenScale":
                    CMultiplyWithPowerOfTenScale(config, arguments);
                    break;
                case "MultiplyByConstant":
                    CMultiplyByConstant(config, arguments);
                    break;
                case "ConvertFdmScaledUnsignedToDouble":
                    CConvertFdmScaledUnsignedToDouble(config, arguments);
                    break;
                case "ConvertFdmBytesToUint":
                    CConvertFdmBytesToUint(config, arguments);
                    break;
                case "ConvertFdmUintToBytes":
                    CConvertFdmUintToBytes(config, arguments);
                    break;
                case "ConvertFdmMultiValueBytesToUints":
                    CConvertFdmMultiValueBytesToUints(config, arguments);
                    break;
                case "ConvertFdmUintsToMultiValueBytes":
                    CConvertFdmUintsToMultiValueBytes(config, arguments);
                    break;
                // Names are matched exactly and case-sensitively; any other name throws
                // NotSupportedException.
                default:
                    throw new NotSupportedException("Can't perform calculations for opertaion " + operation[0]);
            }
        }
        
        /// <summary>
        /// Arguments are the source, a power-of-ten exponent and the target. The exponent is read
        /// as a byte and reinterpreted as sbyte, so 254 means -2. With a = 125 the stored product
        /// is 125 × 10^-2 = 1.25.
        /// </summary>
        private void CMultiplyWithPowerOfTenScale(IInstanceConfig config, string[] arguments)
        {
            long a = config.GetLongValue(arguments[0], isDynamicVariable: true);
            sbyte power_of_ten_exp = (sbyte)config.GetByteValue(arguments[1], isDynamicVariable: true);
            double product = a * Math.Pow(10, power_of_ten_exp);
            string targetIdentifier = arguments[2];
            // The product is stored with isNative false.
            config.SetValue(targetIdentifier, product, isNative: false);
        }

        /// <summary>
        /// Arguments are the augend, the addend and the target. A FormatException from either read
        /// is logged with all the arguments and rethrown, so the target is left unset.
        /// </summary>
        private static void CSumInteger(IInstanceConfig config, string[] arguments)
        {
            long augend, addend;
            try {
                augend = config.GetLongValue(arguments[0], isDynamicVariable: true);
                // Only the first operand is read with isDynamicVariable: true.
                addend = config.GetLongValue(arguments[1]);
            } catch (FormatException) {
                logger.Error("CSumInteger couldn't convert values with arguments '" + string.Join(", ", arguments) + "'");
                throw;
            }
            
            string targetIdentifier = arguments[2];
            long sum = augend + addend;
            config.SetValue(targetIdentifier, sum);
        }

        /// <summary>
        /// Arguments are the minuend, the subtrahend and the target; 10 and 3 store 7. Error
        /// handling matches CSumInteger.
        /// </summary>
        private static void CSubtractInteger(IInstanceConfig config, string[] arguments)
        {
            long minuend, subtrahend;
            try {
                minuend = config.GetLongValue(arguments[0], isDynamicVariable: true);
                subtrahend = config.GetLongValue(arguments[1]);
            } catch (FormatException) {
                logger.Error("CSubtractInteger couldn't convert values with arguments '" + string.Join(", ", arguments) + "'");
                throw;
            }
            
            string targetIdentifier = arguments[2];
            long difference = minuend - subtrahend;
            config.SetValue(targetIdentifier, difference);
        }

        /// <summary>
        /// Integer division turns the bit width into a byte count, so "16" gives 2 bytes and "12"
        /// gives 1. BitConverter yields the long's 8 bytes in platform byte order, and the first
        /// num_bytes are kept: 0x1234 with "16" becomes {0x34, 0x12} on little-endian hardware. A
        /// width above 64 asks for more than 8 bytes, and the copy throws.
        /// </summary>
        private static void CConvertFdmUintToBytes(IInstanceConfig config, string[] arguments)
        {
            // These arguments should be input as strings
            // This is needed for consistency with scripting
            var bit_size_field = arguments[0];
            string source_id = arguments[1];
            string target_id = arguments[2];

            uint num_bytes = Convert.ToUInt32(bit_size_field) / 8;

            var value = config.GetLongValue(source_id, isDynamicVariable: true);
            var value_bytes = BitConverter.GetBytes(value);
            var cut_bytes = new byte[num_bytes];

            Array.Copy(value_bytes, cut_bytes, num_bytes);
            
            config.SetValue(target_id, cut_bytes, isNative: true);
        }

        /// <summary>
        /// Arguments are the bit width, one source per channel, then the target. The packed layout
        /// is a channel-count byte followed by each value's leading bytes in argument order, which
        /// is the layout CConvertFdmMultiValueBytesToUints reads.
        /// </summary>
        private static void CConvertFdmUintsToMultiValueBytes(IInstanceConfig config, string[] arguments)
        {
            var bit_size_field = arguments[0];
            uint num_bytes = Convert.ToUInt32(bit_size_field) / 8;
            
            uint num_channels = (uint)(arguments.Length - 2);

            // For example, width "8" with sources holding 3 and 7 gives the 3-byte array {2, 3,
            // 7}.
            var num_arguments = 1 + num_channels*num_bytes;
            var cut_bytes = new byte[num_arguments];
            cut_bytes[0] = (byte)num_channels;
            

            for (int i = 0; i < num_channels; i++)
            {
                var source_id = arguments[i + 1];
                var value = config.GetLongValue(source_id, isDynamicVariable: true);
                var value_bytes = BitConverter.GetBytes(value);
                var single_value_bytes = new byte[num_bytes];

                Array.Copy(value_bytes, single_value_bytes, num_bytes);
                
                // Channel i starts at 1 + num_bytes × i, after the count byte and the i earlier
                // values.
                Array.Copy(single_value_bytes, sourceIndex: 0, 
                    cut_bytes, destinationIndex: 1 + num_bytes * i, 
                    length: num_bytes);
            }

            var target_id = arguments.Last();
            
            config.SetValue(target_id, cut_bytes, isNative: true);
        }

        /// <summary>
        /// Arguments are the bit width, the source holding the packed array, then one target per
        /// channel. Both checks run before any target is written, so a malformed array or a wrong
        /// target count changes nothing.
        /// </summary>
        private static void CConvertFdmMultiValueBytesToUints(IInstanceConfig config, string[] arguments)
        {
            var bit_size_field = arguments[0]; 
            uint num_bytes = Convert.ToUInt32(bit_size_field) / 8;

            string source_id = arguments[1];
            var bytes = GetBytes(config, source_id);

            var num_params = bytes[0];
            // For example, width "16" with bytes {2, 0x34, 0x12, 0x01, 0x00} passes because 2 × 2
            // = 5 − 1. The channels then read 0x1234 = 4660 and 1.
            if (num_params * num_bytes != bytes.Length - 1)
            {
                throw new ArgumentException(string.Format("Invalid multiple channel Freedom parameter. length: {0}, no. of channels: ", bytes.Length)+
                    string.Format("{0}, bytes per value: {1}", num_params, num_bytes));
            }

            if (num_params != arguments.Length - 2)
            {
                throw new ArgumentException(string.Format("Invalid number of target parameters available for {0} channels: {1}", num_params, arguments.Length - 2));
            }

            for (int i = 0; i < num_params; i++)
            {
                var target_id = arguments[2 + i];

                long startByte = 1 + num_bytes * i;

                UInt64 value = GetUInt64(bytes, startByte, num_bytes);

                // Only an 8-byte width can produce a value above Int64.MaxValue; such values are
                // rejected.
                if (value > Int64.MaxValue){
                    throw new InvalidOperationException(string.Format("CConvertFdmMultiValueBytesToUints" +
                        " value {0} was over max.", value));
                }

                config.SetValue(target_id, value, isNative: true);
            }
        }

        /// <summary>
        /// The whole stored array is read from index 0 and zero-padded to 8 bytes, so {0x34, 0x12}
        /// gives 4660 on little-endian hardware. An array longer than 8 bytes makes the copy in
        /// GetUInt64 throw.
        /// </summary>
        private static void CConvertFdmBytesToUint(IInstanceConfig config, string[] arguments)
        {
            string source_id = arguments[0];
            string target_id = arguments[1];

            var bytes = GetBytes(config, source_id);

            var value = GetUInt64(bytes, 0);

            if (value > Int64.MaxValue){
                throw new InvalidOperationException(string.Format("CConvertFdmBytesToUint" +
                    " value {0} was over max.", value));
            }

            config.SetValue(target_id, (Int64)value, isNative: true);
       }
        
        /// <summary>
        /// The first stored byte is a signed decimal exponent, and the remaining bytes form the
        /// unsigned mantissa. For example, {0xFD, 0xE8, 0x03} gives exponent -3 and mantissa 1000,
        /// stored as 1.0.
        /// </summary>
        private static void CConvertFdmScaledUnsignedToDouble(IInstanceConfig config, string[] arguments)
        {
            string source_id = arguments[0];
            string target_id = arguments[1];

            var bytes = GetBytes(config, source_id);

            var unscaled_value = GetUInt64(bytes, 1);
            sbyte exp = (sbyte)bytes[0];
            var value = Math.Pow(10, exp) * unscaled_value;
            config.SetValue(target_id, value, isNative: true);
        }

        /// <summary>
        /// Bytes are copied into a zeroed 8-byte buffer, so a shorter input reads as zero-extended.
        /// Without a length, everything from start_index is taken; a length longer than what
        /// remains is clamped. For example, 5 bytes with start 3 and length 4 copy only 2 bytes.
        /// More than 8 copied bytes, or a start past the end, make Array.Copy throw.
        /// </summary>
        private static UInt64 GetUInt64(byte[] bytes, long start_index, uint? length = null)
        {
            var tempArray = new byte[8];

            long real_length;
            if (!length.HasValue) {
                real_length = (bytes.Length - start_index);
            } else {
                real_length = length.Value;
                if (real_length > bytes.Length - start_index) {
                    real_length = bytes.Length - start_index;
                }
            }
            Array.Copy(bytes, start_index, tempArray, 0, real_length);

            return BitConverter.ToUInt64(tempArray, 0);
        }
        
        /// <summary>
        /// The stored value must be a byte array, or the cast throws InvalidCastException. ToArray
        /// returns a copy, so callers never touch the stored array.
        /// </summary>
        private static byte[] GetBytes(IInstanceConfig config, string source_id){
            return ((byte[])config.GetValue(source_id)).ToArray();
        }
        
        /// <summary>
        /// The multiplier is a literal parsed with the invariant culture, so "0.5" means one half
        /// under any locale. The source is read without isDynamicVariable.
        /// </summary>
        private static void CMultiplyByConstant(IInstanceConfig config, string[] arguments)
        {
            long multiplicand;
            double multiplier;
            try {
                multiplicand = config.GetLongValue(arguments[0]);
                multiplier = Convert.ToDouble(arguments[1], CultureInfo.InvariantCulture);
            } catch (FormatException) {
                logger.Error("CMultiplyByConstant couldn't convert values with arguments '" + string.Join(", ", arguments) + "'");
                throw;
            }
            
            string targetIdentifier = arguments[2];
            double product = multiplicand * multiplier;
            config.SetValue(targetIdentifier, product);
        }
        
        /// <summary>
        /// Every argument but the last is a source, so a, b, c, total stores a + b + c. With only a
        /// target the stored sum is 0, and an empty array makes Last throw.
        /// </summary>
        private static void CSumDouble(IInstanceConfig config, string[] arguments)
        {
            double sum = 0;

            foreach (string id in arguments.Take(arguments.Length - 1))
            {
                sum += Convert.ToDouble(config.GetValue(id, isDynamicVariable: true));
            }
            
            var targetIdentifier = arguments.Last();

            config.SetValue(targetIdentifier, sum, isNative: true);
        }
        
        /// <summary>
        /// Arguments are two current values, then targets for the base current and the two scale
        /// bytes. The results of MultiChannelScalingCalculator are stored in that order.
        /// </summary>
        private static void CDualDrivingCurrentScaling_FromCurrentValues(IInstanceConfig config, string[] arguments)
        {
            long a = config.GetLongValue(arguments[0], isDynamicVariable: true);
            long b = config.GetLongValue(arguments[1], isDynamicVariable: true);

            MultiChannelCurrentSettings currentSettings = new MultiChannelCurrentSettings()
            {
                current_values = new float[] {a, b}
            };

            var scaledData = MultiChannelScalingCalculator.GetBaseCurrentAndScales(currentSettings);

            config.SetValue(arguments[2], scaledData.base_current, isNative: true);
            config.SetValue(arguments[3], scaledData.scale_values[0], isNative: true);
            config.SetValue(arguments[4], scaledData.scale_values[1], isNative: true);
        }

        /// <summary>
        /// This is the inverse mapping: the base current and the two scale values, then two targets
        /// for the currents. The cast to ushort keeps only the low 16 bits of the base current.
        /// </summary>
        private static void CDualDrivingCurrentScaling_ToCurrentValues(IInstanceConfig config, string[] arguments)
        {
            MultiChannelCurrentScaleData scaledData = new MultiChannelCurrentScaleData
            {
                base_current = (ushort) config.GetLongValue(arguments[0], isDynamicVariable: true),
                scale_values = new byte[2],
            };
            scaledData.scale_values[0] = config.GetByteValue(arguments[1], isDynamicVariable: true);
            scaledData.scale_values[1] = config.GetByteValue(arguments[2], isDynamicVariable: true);

            var currentSettings = MultiChannelScalingCalculator.GetCurrentValuesFromRawValues(scaledData);

            config.SetValue(arguments[3], (double)currentSettings.current_values[0], isNative: true);
            config.SetValue(arguments[4], (double)currentSettings.current_values[1], isNative: true);
        }
    }
}
