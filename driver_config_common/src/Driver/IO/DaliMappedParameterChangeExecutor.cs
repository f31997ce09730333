/*
 * Reads and writes a parameter from a parameter map in DALI device memory, using the parameter's
 * bank and address. The parameter's length decides whether a single-byte, 16-bit or multi-byte
 * memory call is used. Both public entry points first check the map and the parameter's bank and
 * address, then reject byte-array mode, then hand off to a private helper. Writes call the
 * injected bank_open delegate with the bank number before touching memory, while reads never call
 * it.
 */
using System;
using driver_config_common.src.Driver.DeviceParameterMaps;
using driver_config_common.src.DriverInterfaces.DALI;
using NLog;

namespace driver_config_common.src.Driver.IO
{
    public class DaliMappedParameterChangeExecutor : IMappedParameterChangeExecutor
    {
        private readonly ParameterMap map;
        private readonly IDaliEndpoint daliEndpoint;
        /// <summary>
        /// Called with the bank number before every write. A null delegate is only rejected when a
        /// write is attempted, so it does not affect reads.
        /// </summary>
        private readonly Action<byte> bank_open;

        public DaliMappedParameterChangeExecutor(ParameterMap map_, IDaliEndpoint daliEndpoint_, Action<byte> bank_open_)
        {
            this.map = map_;
            this.daliEndpoint = daliEndpoint_;
            this.bank_open = bank_open_;
        }

        /// <inheritdoc />
        public object ReadMappedParameterValue(ParameterMap.Parameter p, bool as_bytes)
        {
            if (this.map == null)
            {
                throw new InvalidOperationException("Can not read parameter value with null parameter map");
            }

            // Both checks run before logging, so a missing bank or address raises
            // InvalidOperationException naming the parameter and the map description instead of
            // failing later on a null cast.
            if (!p.DaliAddress.HasValue || !p.DaliBank.HasValue)
            {
                throw new InvalidOperationException("DaliAddress or DaliBank missing for parameter " + p.Name + " in " + this.map.GetDescription());
            }

            logger.Trace($"Reading {p.Length} bytes starting at bank {p.DaliBank}, address {p.DaliAddress}");

            if (as_bytes)
            {
                throw new NotImplementedException("Reading bytes from parameter mapped DALI not supported");
            }

            // Only the numeric path exists. The object returned is whatever the endpoint read call
            // gives for the chosen width.
            return ReadMappedParameterDali_ToDefaultLong(this.daliEndpoint, p);
        }

        private object ReadMappedParameterDali_ToDefaultLong(IDaliEndpoint daliEndpoint, ParameterMap.Parameter p)
        {
            object result;
            // Width dispatch: length 1 reads one byte, length 2 reads a 16-bit word, lengths 3 to
            // 8 read a value assembled by the endpoint, and anything above 8 throws. For example,
            // Length 4 with no serialization type reads four bytes big endian.
            if (p.Length == 1)
            {
                result = daliEndpoint.ReadMemory((byte)p.DaliBank.Value, (byte)p.DaliAddress.Value);
            }
            else if (p.Length == 2)
            {
                // A 16-bit value is read most significant byte first only for BigEndian. Here a
                // null serialization type gives false, while for lengths 3 to 8 null counts as big
                // endian.
                var msb_first = p.SerializationType == ParameterMap.ParameterSerializationType.BigEndian;
                result = daliEndpoint.ReadMemory16((byte)p.DaliBank.Value, (byte)p.DaliAddress.Value, msb_first);
            }
            else if (p.Length <= 8)
            {
                bool big = p.SerializationType == ParameterMap.ParameterSerializationType.BigEndian || p.SerializationType == null;
                result = daliEndpoint.ReadMemoryLong((byte)p.DaliBank.Value, (byte)p.DaliAddress.Value, (byte)p.Length, big);
            }
            else
            {
                throw new NotImplementedException("Parsing multi-byte variables longer than 8 bytes is not implemented");
            }

            return result;
        }

        /// <inheritdoc />
        public void WriteMappedParameterValue(ParameterMap.Parameter p, object valueToWrite, bool as_bytes)
        {
            if (this.map == null)
            {
                throw new InvalidOperationException("Can not write parameter value with null parameter map");
            }

            if (!p.DaliAddress.HasValue || !p.DaliBank.HasValue)
            {
                throw new InvalidOperationException("DaliAddress or DaliBank missing for parameter " + p.Name + " in " + this.map.GetDescription());
            }

            logger.Trace($"Writing {p.Length} bytes starting at bank {p.DaliBank}, address {p.DaliAddress}");

            if (as_bytes)
            {
                throw new NotImplementedException("Writing over Dali as bytes object not supported");
            }

            this.WriteMappedParameterDali_FromDefaultLong(this.daliEndpoint, this.bank_open, p, valueToWrite);
        }

        private void WriteMappedParameterDali_FromDefaultLong(IDaliEndpoint daliEndpoint, Action<byte> bank_open, ParameterMap.Parameter p, object valueToWrite)
        {
            if (bank_open == null)
            {
                throw new ArgumentNullException(nameof(bank_open));
            }

            // The bank is opened first so the memory writes that follow go to the selected bank.
            // Converting the boxed nullable works here because the public method already checked
            // that the bank is present.
            bank_open(Convert.ToByte(p.DaliBank));

            if (p.Length == 1)
            {
                // Convert.ToByte throws OverflowException for values outside 0 to 255, such as
                // 300. In that case no memory write is made, although the bank has already been
                // opened.
                daliEndpoint.WriteMemory((byte)p.DaliBank.Value, (byte)p.DaliAddress.Value, Convert.ToByte(valueToWrite));
            }
            else if (p.Length == 2)
            {
                // Same rule as the 16-bit read: only an explicit BigEndian gives most significant
                // byte first, and a null serialization type does not.
                var msb_first = p.SerializationType == ParameterMap.ParameterSerializationType.BigEndian;
                daliEndpoint.WriteMemory16((byte)p.DaliBank.Value, (byte)p.DaliAddress.Value, Convert.ToUInt16(valueToWrite), msb_first);
            }
            else if (p.Length <= 8)
            {
                bool big = p.SerializationType == ParameterMap.ParameterSerializationType.BigEndian || p.SerializationType == null;
                // The value is always converted to a 64-bit integer, whatever the length. The
                // endpoint is given the byte count and decides how many bytes to store.
                daliEndpoint.WriteMemoryLong((byte)p.DaliBank.Value, (byte)p.DaliAddress.Value, Convert.ToInt64(valueToWrite), (int)p.Length, big);
            }
            else
            {
                throw new NotImplementedException("Parsing multi-byte variables longer than 8 bytes is not implemented");
            }
        }

        /// <summary>
        /// One logger shared by all instances. It is used only for the trace messages before each
        /// read and write.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
