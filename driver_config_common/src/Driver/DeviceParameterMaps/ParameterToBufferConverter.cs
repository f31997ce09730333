/*
 * Lays out the default values of a set of parameters as one byte image in an NFC buffer. It finds
 * the parameter whose written bytes end furthest and sizes a zero-filled array to that end. It
 * then copies each parameter's default bytes to its memory address, so bytes that no parameter
 * covers stay zero and later parameters overwrite overlapping earlier ones.
 */
using driver_config_common.src.DriverInterfaces.NFC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NLog;

namespace driver_config_common.src.Driver.DeviceParameterMaps
{
    public class ParameterToBufferConverter
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static INFCBuffer ToBuffer(ParameterMap.Parameter[] parameters)
        {
            logger.Trace("Creating buffer from {} parameters", parameters.Length);
            // The byte slicing below assumes BitConverter.GetBytes yields the least significant
            // byte first.
            if (!BitConverter.IsLittleEndian)
            {
                throw new InvalidProgramException("Conversions not possible on big-endian");
            }
            // Starting from the first element means an empty array throws
            // IndexOutOfRangeException. A parameter without an address never wins, because a
            // lifted nullable comparison yields false.
            ParameterMap.Parameter parameterWithHighestEnd = parameters[0];
            foreach (var param in parameters)
            {
                if (param?.MemoryAddress + BytesWritten(param) > parameterWithHighestEnd.MemoryAddress + BytesWritten(parameterWithHighestEnd))
                {
                    parameterWithHighestEnd = param;
                }
            }
            // The image ends at the last byte written by any parameter, e.g. address 40 with
            // length 4 gives 44 bytes.
            var highestAddress = parameterWithHighestEnd.MemoryAddress + BytesWritten(parameterWithHighestEnd);
            var bytes = new byte[(long)highestAddress];
            foreach (var parameter in parameters)
            {
                byte[] byteValue;
                if (parameter.DefaultByteArray != null)
                {
                    byteValue = parameter.DefaultByteArray;
                }
                else
                {
                    // Keeps the low Length bytes; e.g. value 0x1234 with Length 2 gives 34 12,
                    // which becomes 12 34 for big-endian. A Length above 8 still yields only 8
                    // bytes.
                    byteValue = BitConverter.GetBytes(parameter.DefaultValue).Take((int)parameter.Length).ToArray();
                    if (parameter.SerializationType == ParameterMap.ParameterSerializationType.BigEndian)
                    {
                        byteValue = byteValue.Reverse().ToArray();
                    }
                }
                logger.Trace("Saving data {} to buffer at {}, parameter Id {}", BitConverter.ToString(byteValue), parameter.MemoryAddress, parameter.Name);
                // A parameter without a memory address makes this cast throw
                // InvalidOperationException.
                byteValue.CopyTo(bytes, (long)parameter.MemoryAddress);
            }
            return new NFCBuffer(bytes.ToList());
        }

        // A default array is copied whole, even where it is longer than the parameter.
        private static long BytesWritten(ParameterMap.Parameter parameter)
        {
            return Math.Max(parameter.Length, parameter.DefaultByteArray?.Length ?? 0);
        }
    }
}
