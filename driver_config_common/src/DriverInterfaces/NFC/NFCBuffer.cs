using System.Collections.Generic;

namespace driver_config_common.src.DriverInterfaces.NFC
{
    public class NFCBuffer : INFCBuffer
    {
        /// <summary>
        /// The original copy is kept so changes can be found by comparing against it.
        /// </summary>
        private List<byte> original_buf;
        private List<byte> buf_to_modify;

        public NFCBuffer(List<byte> data_in)
        {
            original_buf = data_in;
            buf_to_modify = new List<byte>(original_buf);
        }

        public List<byte> GetFullOriginalBuffer()
        {
            return new List<byte>(original_buf);
        }

        /// <summary>
        ///     Return the set of modified values to the deviceBuffer, in <address, value> pairs matching the write function
        /// </summary>
        /// <returns>Dictionary <uint blockAddress, byte value></returns>
        public Dictionary<uint, byte> GetBufferModifications()
        {
            Dictionary<uint, byte> modifications = new Dictionary<uint, byte>();
            for (int address = 0; address < original_buf.Count; address++)
            {
                if (original_buf[address] != buf_to_modify[address])
                {
                    modifications.Add((uint)address, buf_to_modify[address]);
                }
            }
            return modifications;
        }
        
        /// <summary>
        ///     Read 1 memory byte at 1 address
        /// </summary>
        public byte ReadMemory(uint address)
        {
            // Reads come from the copy being modified, so values written with WriteMemory are seen
            // before they are committed.
            return buf_to_modify[System.Convert.ToInt32(address)];
        }
        /// <summary>
        ///     Read 1 memory word at 1 address
        /// </summary>
        public ushort ReadMemory16(uint address, bool big_endian)
        {
            // The default order is little-endian; big_endian swaps the two bytes.
            ushort data = ReadMemory(address);
            data |= (ushort)(ReadMemory(address + 1) << 8);
            if (big_endian)
            {
                data = data.FlipBytes();
            }
            return data;
        }
        /// <summary>
        ///     Read 1 memory word of arbitrary length at 1 address
        /// </summary>
        /// <param name="length">1-8 bytes</param>
        public ulong ReadMemoryULong(uint address, byte length, bool big_endian)
        {
            // For example, bytes {01 02 03} give 0x010203 big-endian or 0x030201 little-endian.
            ulong data = 0;
            if(big_endian)
            {
                for (uint offset = address; offset < address + length; offset++)
                {
                    data = data << 8 | ReadMemory(offset);
                }
            }
            else
            {
                for (uint offset = address; offset < address + length; offset++)
                {
                    data = (((ulong)ReadMemory(offset)) << ((int)(offset - address) * 8)) | data;
                }
            }
            return data;
        }

        /// <summary>
        ///     Write 1 byte of data at an address
        /// </summary>
        public void WriteMemory(uint address, byte data)
        {
            // Only the copy being modified changes; addresses outside the buffer throw.
            buf_to_modify[System.Convert.ToInt32(address)] = data;
        }
        /// <summary>
        ///     Write 1 word of data at an address
        /// </summary>
        public void WriteMemory16(uint address, ushort data, bool big_endian)
        {
            if (big_endian)
            {
                data = data.FlipBytes();
            }
            WriteMemory(address, (byte)data);
            WriteMemory(address + 1, (byte)(data >> 8));
        }
        /// <summary>
        ///     Write 1 word of arbitrary length at an address
        /// </summary>
        /// <param name="length">1-4 bytes</param>
        public void WriteMemoryULong(uint address, ulong data, uint length, bool big_endian) 
        {
            if (big_endian)
            {
                // Big-endian writes the most significant of the length bytes first. For example,
                // 0x0102 with length 2 writes 01 then 02.
                length--;
                for (int offset = (int)length; offset >= 0; offset--)
                {
                    byte data_piece = (byte)(data >> (offset * 8));
                    WriteMemory(address, data_piece);
                    address++;
                }
            }
            else 
            {
                for (int offset = 0; offset < length; offset++)
                {
                    byte data_piece = (byte)(data >> (offset * 8));
                    WriteMemory(address, data_piece);
                    address++;
                }
            }
        }
    }
}
