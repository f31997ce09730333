/*
 * Declares the DALI contracts shared by the bus and endpoint code. IDaliPortHelper builds frames
 * from an address, a command and DTR values. IDaliEndpoint fixes one device address and offers
 * memory, query and command calls on it. IDaliNetwork scans or readdresses the bus and returns
 * DaliBusItem records, each paired with its endpoint.
 */
using driver_config_common.src.Driver;
using driver_config_common.src.Driver.ParameterMaps;
using System.Collections.Generic;

namespace driver_config_common.src.DriverInterfaces.DALI
{
    /// <summary>
    /// Passed to ListDaliBus as isExtended; it gives its answer for a GTIN and a base software
    /// version read from a device.
    /// </summary>
    public delegate bool IsElvotraExtendedSwVerDelegate(long gtin, DriverSoftwareVersion baseVersion);

    public delegate void DaliActivityCallback(DaliActivityCallbackArgs args);

    public enum DaliBusItemType
    {
        Unknown,
        Multiple,
        Bank0NotAvailable,
        Unaddressed,
        MultipleUnaddressed
    }

    /// <summary>
    /// How many logical control gear units the device has, and which of them this one is.
    /// </summary>
    public class MultiLogicalControlGearInfo
    {
        public MultiLogicalControlGearInfo(uint count, uint index)
        {
            Count = count;
            Index = index;
        }

        public uint Count { get; }
        public uint Index { get; }
    }

    /// <summary>
    /// One entry of a bus listing. The identity fields stay at their defaults when they could not
    /// be read.
    /// </summary>
    public class DaliBusItem
    {
        /// <summary>
        /// A short address, which DaliNetwork.ShortAddressToDeviceAddress converts before an
        /// endpoint is built on it.
        /// </summary>
        public byte shortAddress { get; set; }
        public DaliBusItemType type { get; set; }
        public long gtin { get; set; }
        public DriverSoftwareVersion swVersion { get; set; }
        public long serial { get; set; }
        public char? productRevision { get; set; }
        public MemMapVersions memMapVersions { get; set; }
        public MultiLogicalControlGearInfo multiLogicalControlGearInfo { get; set; }
    }

    public interface IDaliPortHelper
    {
        void SetDTR0(byte value);
        void SetDTR1(byte value);
        void SetDTR2(byte value);
        void SetDTR16(ushort value);
        /// <summary>
        /// bits gives the forward frame length, 16 by default for an address byte plus a command
        /// byte.
        /// </summary>
        void SendCommand(byte devAddrOrOther, byte command, bool twice = false, byte bits = 16);
        byte SendQuery(byte devAddrOrOther, byte command, byte bits = 16);
        void SendExtendedCommand(byte deviceAddressOrOther, byte deviceType, byte command, bool twice = false);
        byte SendExtendedQuery(byte deviceAddressOrOther, byte deviceType, byte command);
        byte ProgramShortAddress(byte deviceShortAddress);
    }

    public interface IDaliNetwork
    {
        List<(DaliBusItem, IDaliEndpoint)> ListDaliBus(IsElvotraExtendedSwVerDelegate isExtended);
        List<(DaliBusItem, IDaliEndpoint)> ReprogramBusAddresses();
    }

    /// <summary>
    /// One control gear on the bus, at a fixed device address.
    /// </summary>
    public interface IDaliEndpoint
    {
        byte ReadMemory(byte bank, byte address);
        /// <summary>
        /// With msb_first true the byte at the lower address becomes the high byte of the result.
        /// </summary>
        ushort ReadMemory16(byte bank, byte address, bool msb_first);
        /// <summary>
        /// Reads length consecutive bytes starting at address and combines them into one long.
        /// </summary>
        long ReadMemoryLong(byte bank, byte address, byte length, bool msb_first);
        /// <summary>
        /// A write to a locked bank leaves the memory unchanged without an exception, as the
        /// endpoint tests show, so the bank must be opened first.
        /// </summary>
        void WriteMemory(byte bank, byte address, byte data);
        void WriteMemory16(byte bank, byte address, ushort data, bool msb_first);
        void WriteMemoryLong(byte bank, byte address, long data, int length, bool msb_first);
        byte ReadE2(byte address);
        void WriteE2(byte address, byte data);
        byte ReadRAM(byte address);
        byte SendQuery(byte command);
        void SendCommand(byte command, bool twice);
        byte SendExtendedQuery(byte deviceType, byte command);
        void SendExtendedCommand(byte deviceType, byte command, bool twice);
        /// <summary>
        /// The selector goes to DTR0, and the answer comes back as a 16-bit value.
        /// </summary>
        ushort QueryColourValue(byte colourValueSelector);
        void SetPortDTR0(byte value);
        void SetPortDTR2(byte value);
        void SetPortDTR16(ushort value);
    }
}
