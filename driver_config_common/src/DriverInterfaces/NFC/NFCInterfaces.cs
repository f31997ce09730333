using driver_config_common.src.Driver;
using driver_config_common.src.Driver.ParameterMaps;
using System;
using System.Collections.Generic;

namespace driver_config_common.src.DriverInterfaces.NFC
{
    /// <summary>
    /// Result codes of the reader's tag calls; 0 is success.
    /// </summary>
    public enum FeigResult
    {
        SUCCESS = 0,
        FAIL,
        MULTIPLE_DEVICES
    }

    /// <summary>
    /// What the reader answers when a configuration is applied.
    /// </summary>
    public enum ConfigChange
    {
        NO_CHANGE = 0,
        CHANGED = 1
    }

    /// <summary>
    /// Thrown when a tag can't be unlocked or its identity can't be read.
    /// </summary>
    public class TagException : Exception
    {
        public TagException(string m) : base(m)
        {
        }
    }

    /// <summary>
    /// A driver's memory image: reads come from the image as read, writes go to a copy whose
    /// differences GetBufferModifications lists. Multi-byte values are big-endian unless told
    /// otherwise.
    /// </summary>
    public interface INFCBuffer
    {
        List<byte> GetFullOriginalBuffer();
        Dictionary<uint, byte> GetBufferModifications();
        byte ReadMemory(uint address);
        ushort ReadMemory16(uint address, bool big_endian = true);
        ulong ReadMemoryULong(uint address, byte length, bool big_endian = true);
        void WriteMemory(uint address, byte data);
        void WriteMemory16(uint address, ushort data, bool big_endian = true);
        void WriteMemoryULong(uint address, ulong data, uint length, bool big_endian);
    }

    /// <summary>
    /// A driver reached over NFC. allow_buffered lets a value read before be returned again.
    /// </summary>
    public interface IElvotraTag
    {
        long GetGtin(bool allow_buffered);
        long GetSerial(bool allow_buffered);
        DriverSoftwareVersion GetSwVersion(bool allow_buffered);
        MemMapVersions GetMapVersions(bool allow_buffered);
        INFCBuffer GetFullBuffer();
        bool WriteFullBuffer(Dictionary<uint, byte[]> banks_to_write);
    }

    /// <summary>
    /// An ISO 15693 tag read and written one 4-byte block at a time; the uint results are reader
    /// result codes, 0 meaning success.
    /// </summary>
    public interface I_ISOTag
    {
        string Uid { get; }
        bool ResetToReady();
        byte GetLastISOErrorCode();
        uint Read(byte blockAddress, out byte[] data);
        uint Write(byte blockAddress, byte[] data);
    }

    /// <summary>
    /// Unlocks a tag before it is read or written.
    /// </summary>
    public interface ITagPreparer
    {
        bool PrepareRead();
        bool PrepareWrite();
    }

    public interface IGeneralTagPrepareHelper
    {
        bool Prepare(Func<bool> check_access, Func<bool> gain_access);
    }

    public interface IBufferWriteOptimizer
    {
        Dictionary<uint, byte[]> CalculateBlocksToWrite(List<byte> original_buffer, Dictionary<uint, byte> modified_values, IEnumerable<uint> skip_block_idx);
    }

    public interface ILiveByteReader
    {
        byte[] Read(uint start_byte_index, uint length);
    }
}
