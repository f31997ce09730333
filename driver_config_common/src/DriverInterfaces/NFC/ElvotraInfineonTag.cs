/*
 * Wraps an I_ISOTag whose UID starts with CompatibleUidStart behind IElvotraTag, deriving a
 * pseudo-GTIN and a serial from fixed byte positions in blocks 4 to 7. Each read or write path
 * first asks the ITagPreparer for access and throws TagException if it is refused. GTIN and serial
 * are cached after a good read, so calls with allow_buffered skip the tag. GetFullBuffer and
 * WriteFullBuffer move whole 4-byte blocks, and disableCLO rewrites blocks 0 to 2 directly. The
 * version and revision getters read nothing from the tag.
 */
using driver_config_common.src.Driver;
using driver_config_common.src.Driver.ParameterMaps;
using FEDM.Core.TagHandler;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace driver_config_common.src.DriverInterfaces.NFC
{
    public class ElvotraInfineonTag : IElvotraTag
    {
        readonly I_ISOTag tag;
        private readonly ITagPreparer tagPreparer;
        /// <summary>
        /// Set only after a fully successful read, so a failed read leaves the cache empty and the
        /// next call goes back to the tag.
        /// </summary>
        private long? buffered_gtin;
        private long? buffered_serial;
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public static string CompatibleUidStart = "E005";

        /// <summary>
        /// Blocks 0 through 12 inclusive, so GetFullBuffer gathers 13 blocks. That range includes
        /// block 12, which InfineonTagPreparer writes its access code to.
        /// </summary>
        private static readonly int numBanks = 12 + 1;

        public ElvotraInfineonTag(I_ISOTag t, ITagPreparer tagPreparer)
        {
            // The check runs before any field is set, so an incompatible tag yields no object.
            // ElvotraTagFactory tests the same prefix before calling here.
            if (!t.Uid.StartsWith(CompatibleUidStart))
            {
                throw new IncompatibleTagException("Tag is not an Infineon NLM tag");

            }
            this.tag = t;
            this.tagPreparer = tagPreparer;
        }

        /// <summary>
        /// Infineon NLM tags don't include a GTIN
        /// Instead, we're construction the pseudo-GTIN from two segments from the serial number
        /// </summary>
        public long GetGtin(bool allow_buffered)
        {
            if (allow_buffered)
            {
                if (buffered_gtin.HasValue)
                {
                    return buffered_gtin.Value;
                }
            }

            if (!tagPreparer.PrepareRead())
            {
                throw new TagException("Can't unlock tag");
            }

            uint res;
            byte[] bank4, bank5;
            try
            {
                // Status codes are OR-ed together, so a nonzero status from either read makes the
                // method return -1 without caching anything.
                res = tag.Read(4, out bank4); //4 - bits 0 to 31
                res |= tag.Read(5, out bank5); // 5 - bits 32 to 63
            }
            catch (Exception e)
            {
                logger.Error(e);
                return -1;
            }

            if (res != 0) return -1;

            // Six bytes in big-endian order, bank4 bytes 0 to 3 then bank5 bytes 0 to 1. For
            // example, bank4 = 01 02 03 04 and bank5 = 05 06 give 0x010203040506. The value fits
            // in 48 bits, so it is never negative.
            buffered_gtin = (long)(((ulong)bank5[1]) |
                     ((ulong)bank5[0] << 8) |
                     ((ulong)bank4[3] << 16) |
                     ((ulong)bank4[2] << 24) |
                     ((ulong)bank4[1] << 32) |
                     ((ulong)bank4[0] << 40)
                     );

            return (long)buffered_gtin;
        }

        public long GetSerial(bool allow_buffered)
        {
            if (allow_buffered)
            {
                if (buffered_serial.HasValue)
                {
                    return buffered_serial.Value;
                }
            }

            if (!tagPreparer.PrepareRead())
            {
                throw new TagException("Can't unlock tag");
            }

            uint res;
            byte[] bank5, bank6, bank7;
            try
            {
                res = tag.Read(5, out bank5); // 5 - bits 32 to 63
                res |= tag.Read(6, out bank6); // 6 - bits 64 to 95
                res |= tag.Read(7, out bank7); // 7 - bits 96 to 127
            }
            catch (Exception e)
            {
                logger.Error(e);
                return -1;
            }

            if (res != 0) return -1;

            // Eight bytes in big-endian order, starting at the two bank5 bytes that GetGtin leaves
            // out. For example, bank5 bytes 2 to 3 = 0A 0B, bank6 = 01 02 03 04 and bank7 = 05 06
            // give 0x0A0B010203040506. The cast to long keeps the bit pattern, so a leading byte
            // of 0x80 or more comes out negative.
            buffered_serial = (long)(((ulong)bank7[1]) |
                ((ulong)bank7[0] << 8) |
                       ((ulong)bank6[3] << 16) |
                       ((ulong)bank6[2] << 24) |
                       ((ulong)bank6[1] << 32) |
                       ((ulong)bank6[0] << 40) |
                       ((ulong)bank5[3] << 48) |
                       ((ulong)bank5[2] << 56)
                       );

            return (long)buffered_serial;
        }

        /// <summary>
        /// Unlike the other operations, this does not go through tagPreparer. It returns false at
        /// the first nonzero status, and blocks already written stay changed.
        /// </summary>
        public bool disableCLO()
        {
            /*turn off the "Conditional Last Operation" function on the NFC tag and manually
             * change the DAPDataDirectoryPointer value to a specific pattern.
             * Infineon ticket Hx8Cx-1*/
            if (tag.Read(0, out byte[] message) != 0)
            {
                return false;
            }
            message[0] = 0xFF;
            message[1] = 0xFF;
            if (tag.Write(0, message) != 0)
            {
                return false;
            }

            /*change the DAPDataDirectoryPointer value to a specific pattern*/
            byte[] first_datapointer_pattern = new byte[] {
                0xF4, 0xF5, 0xF6, 0xF7
            };
            byte[] second_datapointer_pattern = new byte[] {
                0xF0, 0xF1, 0xF2, 0xF3
            };
            if (tag.Write(1, first_datapointer_pattern) != 0)
            {
                return false;
            }
            if (tag.Write(2, second_datapointer_pattern) != 0)
            {
                return false;
            }
            return true;
        }

        public INFCBuffer GetFullBuffer()
        {
            if (!tagPreparer.PrepareRead())
            {
                throw new TagException("Can't unlock tag");
            }

            List<byte> deviceBuffer = new List<byte>();
            byte[] temp;

            for (byte bank = 0; bank < numBanks; bank++)
            {
                uint res = tag.Read(bank, out temp);

                // A failed or null read adds four zero bytes instead of aborting, so each later
                // block keeps its offset of 4 × bank.
                if (res != (uint)FeigResult.SUCCESS || temp == null)
                {
                    deviceBuffer.AddRange(new byte[4]);
                }
                else
                {
                    deviceBuffer.AddRange(temp);
                }
            }

            return new NFCBuffer(deviceBuffer);
        }

        /// <summary>
        /// Stops at the first failed write and returns false; earlier blocks stay written.
        /// </summary>
        public bool WriteFullBuffer(Dictionary<uint, byte[]> banks_to_write)
        {
            if (!tagPreparer.PrepareWrite())
            {
                throw new TagException("Can't unlock tag");
            }

            foreach (KeyValuePair<uint, byte[]> bank in banks_to_write)
            {
                // Keys are cast to byte, so key 256 would address block 0.
                if (tag.Write((byte)bank.Key, bank.Value) != (uint)FeigResult.SUCCESS)
                {
                    logger.Debug($"Write failed at index {bank.Key}");
                    return false;
                }
                logger.Debug($"Write success at index {bank.Key}");
            }
            return true;
        }

        /// <summary>
        /// None of the version or revision getters reads the tag. Each returns null whatever
        /// allow_buffered is.
        /// </summary>
        public DriverSoftwareVersion GetSwVersion(bool allow_buffered)
        {
            return null;
        }

        public MemMapVersions GetMapVersions()
        {
            return null;
        }

        public MemMapVersions GetMapVersions(bool allow_buffered)
        {
            // The (true, false) flags differ from ElvotraTag's (false, true), and no map IDs are
            // given.
            return new MemMapVersions(true, false, 0, 0, null, null);
        }

        public char? GetProductRevision(bool allow_buffered)
        {
            return null;
        }

        public uint? GetHardwareRevision(bool allow_buffered)
        {
            return null;
        }
    }
}
