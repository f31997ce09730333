using driver_config_common.src.Driver;
using driver_config_common.src.Driver.ParameterMaps;
using driver_config_common.src.DriverInterfaces.NFC.Bootstrappers;
using FEDM.Core.TagHandler;
using NLog;
using OBID;
using System;
using System.Collections.Generic;
using System.Linq;

namespace driver_config_common.src.DriverInterfaces.NFC
{
    /// <summary>
    /// Tag for the ST types, which uses a bootstrapper chosen by map version for its product data.
    /// Results are cached per instance.
    /// </summary>
    public class ElvotraTag : IElvotraTag
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Read a single bank from the NFC tag
        /// </summary>
        /// <param name="bankIndex">Index of the bank to read</param>
        /// <param name="data">Reference to array filled with read data; null if read unsuccessful</param>
        /// <returns>Success of the operation</returns>
        private bool read(byte bankIndex, out byte[] data)
        {
            uint result = tag.Read(bankIndex, out data);
            if (result != (uint)FeigResult.SUCCESS)
            {
                logger.Error(string.Format("NFC read from Elvotra tag bank index {0} failed with response {1}", bankIndex, result));
                data = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Write single bank to the NFC tag
        /// </summary>
        /// <param name="bankIndex">Index of bank to write</param>
        /// <param name="data">Data to write</param>
        /// <returns>Success of the operation</returns>
        private bool write(byte bankIndex, byte[] data)
        {
            uint result = tag.Write(bankIndex, data);
            if (result != (uint)FeigResult.SUCCESS)
            {
                logger.Error(string.Format("NFC write to ST tag failed with response {0}", result));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Created on first use and reused after that; it is never rebuilt, even when the map
        /// versions are read again.
        /// </summary>
        IST_DriverBootstrapper bootstrapper;
        private IBootstrapperFactory bootstrapperFactory;
        private readonly ITagPreparer tagPreparer;
        private I_ISOTag tag;
        private long? buffered_gtin;
        private long? buffered_serial;
        private MemMapVersions buffered_map_versions;
        private DriverSoftwareVersion buffered_swVersion;
        private char? buffered_product_revision_value;
        /// <summary>
        /// These flags are separate from the values because null is a valid cached revision.
        /// </summary>
        private bool buffered_product_revision = false;
        private uint? buffered_hw_revision_value;
        private bool buffered_hw_revision = false;

        private readonly byte majorMapVersionAddress = 1;
        private readonly byte minorMapVersionAddress = 2;
        private readonly uint tagBlocksSize = 110;

        public event Action<float> LoadProgressed;

        public ElvotraTag(I_ISOTag t, IBootstrapperFactory factory, ITagPreparer tagPreparer)
        {
            tag = t;
            bootstrapperFactory = factory;
            this.tagPreparer = tagPreparer;
        }

        /// <summary>
        /// Elvotra Tags handles GTIN by storing a EAN-13 string in Manufacturing -> Data -> ManufacturingSerialNumber
        /// This string is then translated into a uint64 and returned in GTIN-13 format
        /// </summary>
        /// <returns>long from 0 to 9 999 999 999 999, or -1</returns>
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
            // This needs the map versions, so the first GTIN call also reads block 0.
            LoadBootstrapper();

            long result = bootstrapper.GetGTIN();
            // -1 is turned into an exception here, whereas the Infineon tag returns it.
            if (result == -1) throw new TagException("Couldn't read GTIN from tag");

            buffered_gtin = result;

            return result;
        }

        private void LoadBootstrapper()
        {
            if (bootstrapper != null)
            {
                return;
            }

            bootstrapper = bootstrapperFactory.GetBootstrapper(GetMapVersions(true), read);
        }

        /// <summary>
        /// Elvotra Tags handles serial by storing the string directly into Manufacturing -> Data -> ManufacturingSerialNumber
        /// This string is then translated into a part of the return value by treating the first string.Length bytes as ASCII characters
        /// </summary>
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
            LoadBootstrapper();

            long result = bootstrapper.GetSerial();
            if (result == -1) throw new TagException("Couldn't read Serial from tag");

            buffered_serial = result;

            return result;
        }

        /// <summary>
        /// Byte 1 of block 0 is major map version
        /// Byte 2 of block 0 is minor map version
        /// Bytes 1-3 of block 1 and bytes 0-2 of block 2 form the ulong map ID for Freedom
        /// For Uni, the lower 4 of those bytes are the uint map ID and the upper 2 bytes the map version
        /// </summary>
        public MemMapVersions GetMapVersions(bool allow_buffered)
        {
            if (allow_buffered && buffered_map_versions != null)
            {
                return buffered_map_versions;
            }

            if (!tagPreparer.PrepareRead())
            {
                throw new TagException("Can't unlock tag");
            }

            byte[] block_0;
            try
            {
                if (!read( 0, out block_0 )) { throw new TagException("Couldn't read map versions"); }
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw;
            }

            // Bytes 1 and 2 of block 0 hold the version; byte 0 and byte 3 are ignored.
            uint major = block_0[majorMapVersionAddress];
            uint minor = block_0[minorMapVersionAddress];

            ulong? freedom = null;
            UniParameterMapVersions uni = null;
            // Only versions 9.9 and 10.10 carry a map ID, so other versions get null for both.
            if (major == 9 && minor == 9)
            {
                freedom = GetFreedomMapId();
            }
            else if (major == 10 && minor == 10)
            {
                uni = GetUniMapId();
            }

            // The result is cached even when neither ID applies, so later buffered calls skip the
            // tag.
            buffered_map_versions = new MemMapVersions(false, true, major, minor, freedom, uni);
            return buffered_map_versions;
        }

        private UniParameterMapVersions GetUniMapId()
        {
            // Uni uses the same six bytes: bits 0 to 31 are the map ID and bits 32 to 47 are the
            // version.
            ulong uni_data = GetFreedomMapId();
            uint uid = (uint)uni_data;
            ushort version = (ushort)(uni_data >> 32);
            return new UniParameterMapVersions(uid, version);
        }

        private ulong GetFreedomMapId()
        {
            byte[] block_1, block_2;
            try
            {
                // The non-short-circuit & makes both reads run, so each failure gets logged.
                if (!(read( 1, out block_1 ) & read( 2, out block_2 )))
                {
                    throw new TagException("Couldn't read Freedom map ID");
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw;
            }

            // Little-endian over six bytes. For example, block_1 {_, 11, 22, 33} and block_2 {44,
            // 55, 66, _} give 0x665544332211.
            return (block_1[1]) |
                   ((ulong)block_1[2] << 8) |
                   ((ulong)block_1[3] << 16) |
                   ((ulong)block_2[0] << 24) |
                   ((ulong)block_2[1] << 32) |
                   ((ulong)block_2[2] << 40);
        }

        /// <summary>
        /// Get the remote software version for ST25 drivers
        /// </summary>
        /// <remarks>
        /// Requires a complete read-out of banks 0x0A (major), 0x0B (minor), 0x0C (day), 0x0D (month) and 0x0E (year: 2y)
        ///  Example:
        ///         Banks 0x0A   0x0B   0x0C   0x0D   0x0E
        ///            Content 0x02 0x09 0x13 0x06 0x17 => Software Version 2.9 (2019/06/13 0017)
        ///         Hex:Char ->  2    9    19   06   17
        /// </remarks>
        /// <returns>Software version detected on a given NFC tag, or null in case detection fails</returns>
        public DriverSoftwareVersion GetSwVersion(bool allow_buffered)
        {
            if (allow_buffered && buffered_swVersion != null)
            {
                return buffered_swVersion;
            }

            if (!tagPreparer.PrepareRead())
            {
                throw new TagException("Can't unlock tag");
            }
            LoadBootstrapper();

            // A null result is not kept as a cached value, so the next buffered call reads again.
            buffered_swVersion = bootstrapper.GetSwVersion();

            return buffered_swVersion;
        }

        /// <summary>
        /// Read blocks from index 0 to 109, which is the full memory buffer on the NFC tag
        /// </summary>
        /// <returns>object INFCBuffer containing the device buffer if the read completed fully, null if not</returns>
        public INFCBuffer GetFullBuffer()
        {
            if (!tagPreparer.PrepareRead())
            {
                throw new TagException("Can't unlock tag");
            }

            INFCBuffer deviceBuffer;
            // Any failed block discards the whole read and gives null, unlike the Infineon tag,
            // which pads with zeros.
            if (ReadFullBuffer(out List<byte> bank_data_arr) == FeigResult.SUCCESS)
            {
                deviceBuffer = new NFCBuffer(bank_data_arr);
            } 
            else
            {
                deviceBuffer = null;
            }
            
            return deviceBuffer;
        }

        private FeigResult ReadFullBuffer(out List<byte> deviceBuffer)
        {
            deviceBuffer = new List<byte>();
            try
            {
                byte[] bank_addr = null;
                //full buffer read with number_of_blocks = 110 will skip blocks 108 and 109, where we have Feig settings generally stored
                // this can be avoided by reading blocks separately
                for (uint index = 0; index < tagBlocksSize; index++)
                { 
                    if (read((byte)index, out bank_addr))
                    {
                        for (int offset = 0; offset < 4; offset++)  // Each bank 32 bits i.e. 4 bytes
                        {
                            deviceBuffer.Add(bank_addr[offset]);   //Data address is (block address) + (offset)
                        }
                        float progress = CalculateProgress(tagBlocksSize, index);
                        // Progress reaches 100 on the last block, index 109: 109 / (109 / 100) =
                        // 100.
                        this.LoadProgressed?.Invoke(progress);
                    }
                    else
                    {
                        logger.Info("NFC read fail");
                        return FeigResult.FAIL;
                    }
                }

                logger.Trace("ReadFullBuffer output: [" + string.Join(", ", deviceBuffer) + "]");

                return FeigResult.SUCCESS;
            }
            catch (FeReaderDriverException e)
            {
                logger.Error(e);
                return FeigResult.FAIL;
            }
            catch (FePortDriverException e)
            {
                logger.Info("NFC read fail: timeout");
                logger.Error(e);
                // A port exception is reported as MULTIPLE_DEVICES, not FAIL, so callers can tell
                // it apart.
                return FeigResult.MULTIPLE_DEVICES;
            }
            catch (FedmException e)
            {
                logger.Error(e);
                return FeigResult.FAIL;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return FeigResult.FAIL;
            }
        }

        /// <summary>
        /// Gives 0 to 100 for indices 0 to total-1. With total_blocks equal to 1 the divisor is
        /// zero, which gives infinity or NaN.
        /// </summary>
        private float CalculateProgress(uint total_blocks, uint current_block)
        {
            float one_percent_of_blocks = (float)(total_blocks-1) / 100.0f;
            return (float)current_block / one_percent_of_blocks;
        }

        /// <summary>
        /// Return the product revision of the driver under investigation.
        /// </summary>
        public char? GetProductRevision(bool allow_buffered)
        {
            // Unlike the other getters, this does not call the preparer before using the tag.
            if (allow_buffered && buffered_product_revision)
            {
                return buffered_product_revision_value;
            }
            LoadBootstrapper();
            buffered_product_revision_value = bootstrapper.GetProductRevision();
            buffered_product_revision = true;

            return buffered_product_revision_value;
        }

        /// <summary>
        /// Return the hardware revision of the driver under investigation.
        /// </summary>
        public uint? GetHardwareRevision(bool allow_buffered)
        {
            if (allow_buffered && buffered_hw_revision)
            {
                return buffered_hw_revision_value;
            }
            LoadBootstrapper();
            buffered_hw_revision_value = bootstrapper.GetHardwareRevision();
            buffered_hw_revision = true;

            return buffered_hw_revision_value;
        }

        /// <summary>
        /// Write blocks at given indices with given values
        /// Writing will be successful even if trying to write to blocks which are not exposed by the context Map
        /// </summary>
        /// <param name="banks_to_write">Dictionary of key: uint block index, value: 4-byte Data Bank</param>
        /// <returns>Success as bool</returns>
        public bool WriteFullBuffer(Dictionary<uint, byte[]> banks_to_write)
        {
            try
            {
                if(!tagPreparer.PrepareWrite())
                {
                    throw new TagException("Can't unlock tag");
                }

                // Exceptions, including a failed unlock, become false rather than reaching the
                // caller.
                return CommitBufferInternal(banks_to_write);
            }
            catch (FeReaderDriverException) { }
            catch (FePortDriverException)
            {
                logger.Info("NFC read fail: timeout");
            }
            catch (FedmException) { }
            catch (Exception e)
            {
                logger.Error(e);
            }

            return false;
        }

        private bool CommitBufferInternal(Dictionary<uint, byte[]> banks_to_write)
        {
            logger.Trace("CommitBufferInternal with: [" + string.Join(", ", banks_to_write.Select(a => $"<{a.Key}: {BitConverter.ToString(a.Value)}>")) + "]");
            // current_bank counts from 1, so one more than the count of entries is passed and the
            // last entry gives count/count*100, also for a single bank.
            uint total_banks = (uint)banks_to_write.Count;
            this.LoadProgressed?.Invoke(0.0f);
            uint current_bank = 0; // progress counter

            foreach (KeyValuePair<uint, byte[]> bank in banks_to_write)
            {
                // Stops at the first failed write; earlier blocks stay written.
                if (!write((byte)bank.Key, bank.Value))
                {
                    return false;
                }
                float progress = CalculateProgress(total_banks + 1, ++current_bank);
                logger.Trace(string.Format("CommitBufferInternal progress: {0}", progress));
                this.LoadProgressed?.Invoke(progress);
            }

            return true;
        }
    }
}
