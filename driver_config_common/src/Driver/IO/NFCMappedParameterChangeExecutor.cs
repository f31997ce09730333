/*
 * Reads and writes mapped parameters in an NFC memory buffer, starting at each parameter's
 * MemoryAddress. Both directions first require a map and a MemoryAddress, then branch on as_bytes.
 * Byte mode copies Length bytes one address at a time. Value mode picks an access by Length: a
 * single byte for 1, a 16-bit access for 2, a variable-width unsigned access for up to 8, and
 * NotImplementedException beyond that.
 */
using System;
using NLog;
using driver_config_common.src.DriverInterfaces.NFC;
using driver_config_common.src.Driver.DeviceParameterMaps;

namespace driver_config_common.src.Driver.IO
{
    public class NFCMappedParameterChangeExecutor : IMappedParameterChangeExecutor
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        readonly ParameterMap map;
        readonly INFCBuffer buffer;


        public NFCMappedParameterChangeExecutor
            (ParameterMap map_
            , INFCBuffer buffer_
            )
        {
            map = map_;
            buffer = buffer_;
        }

        public dynamic ReadMappedParameterValue(ParameterMap.Parameter p, bool as_bytes)
        {
            // The map is used only for this guard and for the description in error messages; the
            // address and length come from the parameter p.
            if (map == null)
            {
                throw new InvalidOperationException("Can not read parameter value with null parameter map");
            }

            if(p.MemoryAddress == null)
            {
                throw new InvalidOperationException("No MemoryAddress exists for parameter " + p.Name + " in " + map.GetDescription());
            }

            logger.Trace($"Reading {p.Length} bytes starting at NFC address {p.MemoryAddress}");

            dynamic value;
            if (as_bytes)
            {
                value = ReadMappedParameterNFC_ToBytes(buffer, p);
            }
            else
            {
                value = ReadMappedParameterNFC_ToDefaultLong(buffer, p);
            }

            return value;
        }

        private dynamic ReadMappedParameterNFC_ToBytes(INFCBuffer buffer, ParameterMap.Parameter p)
        {
            var bytes = new byte[p.Length];

            // Byte i comes from MemoryAddress + i, so a 3-byte parameter at address 0x20 fills
            // bytes[0..2] from 0x20, 0x21 and 0x22 in address order, with no byte-order handling.
            for(long i = 0; i < p.Length; i++)
            {
                bytes[i] = buffer.ReadMemory((uint)(p.MemoryAddress + i));
            }

            return bytes;
        }

        private dynamic ReadMappedParameterNFC_ToDefaultLong(INFCBuffer buffer, ParameterMap.Parameter p)
        {
            dynamic value;
            if (p.Length == 1)
            {
                value = buffer.ReadMemory((uint)(p.MemoryAddress));
            }
            else if (p.Length == 2)
            {
                // An undeclared serialization type passes false here, unlike the 3 to 8 byte
                // branch below, where undeclared counts as big-endian.
                bool big_endian = p.SerializationType == ParameterMap.ParameterSerializationType.BigEndian;
                value = buffer.ReadMemory16((uint)(p.MemoryAddress), big_endian);
            }
            else if (p.Length <= 8)
            {
                // NOTE big-endian is also the default if no serialization type was declared.
                bool big_endian = (p.SerializationType == ParameterMap.ParameterSerializationType.BigEndian) || p.SerializationType == null;
                value = buffer.ReadMemoryULong((uint)(p.MemoryAddress), (byte)(p.Length), big_endian);
            }
            else
            {
                throw new NotImplementedException("Parsing multi-byte variables longer than 8 bytes is not implemented");
            }

            return value;

        }

        /// <summary>
        /// Unlike the read path, the trace line is written before the MemoryAddress check, so it is
        /// logged even when the write is then rejected.
        /// </summary>
        public void WriteMappedParameterValue(ParameterMap.Parameter p, dynamic valueToWrite, bool as_bytes)
        {
            if (map == null)
            {
                throw new InvalidOperationException("Can not write parameter value with null parameter map");
            }

            logger.Trace($"Writing {p.Length} bytes starting at NFC address {p.MemoryAddress}");

            if(p.MemoryAddress == null)
            {
                throw new InvalidOperationException("No MemoryAddress exists for parameter " + p.Name + " in " + map.GetDescription());
            }

            if (as_bytes)
            {
                // valueToWrite is dynamic, so the byte[] parameter is bound at run time, and a
                // value that is not a byte array throws a RuntimeBinderException there.
                WriteMappedParameterNFC_FromBytes(buffer, p, valueToWrite);
            }
            else
            {
                WriteMappedParameterNFC_FromDefaultLong(buffer, p, valueToWrite);
            }


        }

        private void WriteMappedParameterNFC_FromBytes(INFCBuffer buffer, ParameterMap.Parameter p, byte[] valueToWrite)
        {
            // Lengths must match exactly, so a 3-byte array for a 4-byte parameter is rejected
            // before any byte is written.
            if (p.Length != valueToWrite.Length)
            {
                throw new InvalidOperationException($"Attempted write of length {valueToWrite.Length} to param sized {p.Length}");
            }

            for (int i = 0; i < valueToWrite.Length; i++)
            {
                byte b = valueToWrite[i];
                buffer.WriteMemory((uint) (p.MemoryAddress + i), b);
            }
        }

        private void WriteMappedParameterNFC_FromDefaultLong(INFCBuffer buffer, ParameterMap.Parameter p, dynamic valueToWrite)
        {
            if (p.Length == 1)
            {
                // Convert.ToByte, ToUInt16 and ToUInt64 throw OverflowException for values outside
                // their range, such as 256 for a 1-byte parameter or any negative number, so such
                // values fail before the buffer is touched.
                buffer.WriteMemory((uint)p.MemoryAddress, Convert.ToByte(valueToWrite));
            }
            else if (p.Length == 2)
            {
                bool big_endian = p.SerializationType == ParameterMap.ParameterSerializationType.BigEndian;
                buffer.WriteMemory16((uint)p.MemoryAddress, Convert.ToUInt16(valueToWrite), big_endian);
            }
            else if (p.Length <= 8)
            {
                // NOTE big-endian is also the default if no serialization type was declared.
                bool big_endian = (p.SerializationType == ParameterMap.ParameterSerializationType.BigEndian) || p.SerializationType == null;
            
                buffer.WriteMemoryULong((uint)p.MemoryAddress, Convert.ToUInt64(valueToWrite), (byte)p.Length, big_endian);
            }
            else
            {
                throw new NotImplementedException("Parsing multi-byte variables longer than 8 bytes is not implemented");
            }
        }


    }
}
