using driver_config_common.src.DriverInterfaces.NFC.Bootstrappers;
using System.Collections.Generic;

namespace driver_config_common.src.DriverInterfaces.NFC
{
    /// <summary>
    /// Class to read an arbitrary number of bytes from NFC device
    /// Accounts for reads being 4 bytes wide. 
    /// </summary>
    public class LiveByteReader : ILiveByteReader
    {

        private static readonly uint blockSize = 4; //NFC bytes per bank
        private readonly readDelegate read;

        public LiveByteReader(readDelegate read_)
        {
            this.read = read_;
        }

        /// <summary>
        /// Read a specified quantity of NFC memory bytes from a specified memory location
        /// </summary>
        /// <param name="start_byte_index">index of the first byte to read, counting from 0</param>
        /// <param name="length">arbitrary number of bytes to read, including the bytes on start_byte_index</param>
        /// <returns>an array of bytes read</returns>
        public byte[] Read(uint start_byte_index, uint length)
        {
            // Length must be at least 1; a length of 0 wraps the unsigned end index around.
            uint end_byte_index = start_byte_index + length - 1;

            // For example, start 6 and length 4 read banks 1 and 2 (bytes 4 to 11) and return the
            // slice at offset 2.
            uint first_bank_index = start_byte_index / blockSize;
            uint last_bank_index = end_byte_index / blockSize;

            List<byte> data = ReadBanks(first_bank_index, last_bank_index);

            if (data == null)
            {
                return null;
            }

            uint offset = start_byte_index % blockSize;
            return data.GetRange((int)offset, (int)length).ToArray();
        }

        private List<byte> ReadBanks(uint first, uint last)
        {
            List<byte> data = new List<byte>();
            for (uint index = first; index < last + 1; index++)
            {
                // Any failed bank makes the whole read return null.
                if (!read((byte)index, out byte[] temp))
                {
                    return null;
                }
                data.AddRange(temp);
            }

            return data;
        }
    }
}
