using driver_config_common.src.Driver;
using driver_config_common.src.Driver.ParameterMaps;
using System;
using System.Collections.Generic;

namespace driver_config_common.src.DriverInterfaces.DALI
{
    /// <summary>
    /// One control gear at a fixed device address. Memory bank access follows IEC 62386-102:
    /// DTR1 selects the bank and DTR0 the address, and each read or write moves DTR0 on by one.
    /// </summary>
    public class DaliEndpoint : IDaliEndpoint
    {
        // Bank 0 layout (IEC 62386-102 edition 2).
        private const byte GtinAddress = 0x03;
        private const byte FirmwareVersionAddress = 0x09;
        private const byte IdentificationNumberAddress = 0x0B;
        private const byte HardwareVersionAddress = 0x13;
        private const byte LogicalUnitCountAddress = 0x19;
        private const byte LogicalUnitIndexAddress = 0x1A;
        // Manufacturer data after the standard part of bank 0: the third part of an extended
        // software version and the parameter map version.
        private const byte ExtendedVersionAddress = 0x1B;
        private const byte MapVersionAddress = 0x1C;
        // The driver mirrors its EEPROM in memory bank 2 and its RAM in memory bank 3.
        private const byte E2Bank = 2;
        private const byte RamBank = 3;

        private readonly IDaliPortHelper port;
        private readonly byte deviceAddress;

        public DaliEndpoint(IDaliPortHelper port, byte deviceAddress)
        {
            this.port = port;
            this.deviceAddress = deviceAddress;
        }

        public byte ReadMemory(byte bank, byte address)
        {
            port.SetDTR1(bank);
            port.SetDTR0(address);
            return port.SendQuery(deviceAddress, Constants.READ_MEMORY_LOCATION);
        }

        /// <summary>
        /// Reads length bytes from consecutive addresses; for example bytes 01 02 give 0x0102 most
        /// significant byte first and 0x0201 otherwise.
        /// </summary>
        public long ReadMemoryLong(byte bank, byte address, byte length, bool msb_first)
        {
            port.SetDTR1(bank);
            port.SetDTR0(address);
            long value = 0;
            for (int i = 0; i < length; i++)
            {
                long b = port.SendQuery(deviceAddress, Constants.READ_MEMORY_LOCATION);
                value = msb_first ? (value << 8) | b : value | (b << (8 * i));
            }
            return value;
        }

        public ushort ReadMemory16(byte bank, byte address, bool msb_first)
        {
            return (ushort)ReadMemoryLong(bank, address, 2, msb_first);
        }

        /// <summary>
        /// Enables memory writes, then writes the bytes to consecutive addresses. The bank must be
        /// unlocked for any address other than its lock byte.
        /// </summary>
        private void WriteBytes(byte bank, byte address, IEnumerable<byte> data)
        {
            port.SetDTR1(bank);
            port.SetDTR0(address);
            port.SendCommand(deviceAddress, Constants.ENABLE_WRITE_MEMORY, true);
            foreach (byte b in data)
            {
                port.SendCommand(Constants.Addressing_Commands.WRITE_MEMORY_LOCATION_NO_REPLY, b);
            }
        }

        public void WriteMemory(byte bank, byte address, byte data)
        {
            WriteBytes(bank, address, new[] { data });
        }

        public void WriteMemoryLong(byte bank, byte address, long data, int length, bool msb_first)
        {
            var bytes = new byte[length];
            for (int i = 0; i < length; i++)
            {
                int shift = 8 * (msb_first ? length - 1 - i : i);
                bytes[i] = (byte)(data >> shift);
            }
            WriteBytes(bank, address, bytes);
        }

        public void WriteMemory16(byte bank, byte address, ushort data, bool msb_first)
        {
            WriteMemoryLong(bank, address, data, 2, msb_first);
        }

        public byte ReadE2(byte address) => ReadMemory(E2Bank, address);
        public void WriteE2(byte address, byte data) => WriteMemory(E2Bank, address, data);
        public byte ReadRAM(byte address) => ReadMemory(RamBank, address);

        public byte SendQuery(byte command) => port.SendQuery(deviceAddress, command);
        public void SendCommand(byte command, bool twice) => port.SendCommand(deviceAddress, command, twice);
        public byte SendExtendedQuery(byte deviceType, byte command) => port.SendExtendedQuery(deviceAddress, deviceType, command);
        public void SendExtendedCommand(byte deviceType, byte command, bool twice) => port.SendExtendedCommand(deviceAddress, deviceType, command, twice);

        public void SetPortDTR0(byte value) => port.SetDTR0(value);
        public void SetPortDTR2(byte value) => port.SetDTR2(value);
        public void SetPortDTR16(ushort value) => port.SetDTR16(value);

        /// <summary>
        /// The query answers the high byte and leaves the low byte in DTR0.
        /// </summary>
        public ushort QueryColourValue(byte colourValueSelector)
        {
            port.SetDTR0(colourValueSelector);
            byte high = port.SendExtendedQuery(deviceAddress, Constants.DEVICE_TYPE_COLOUR_CONTROL, Constants.QUERY_COLOUR_VALUE);
            byte low = port.SendQuery(deviceAddress, Constants.QUERY_CONTENT_DTR0);
            return (ushort)((high << 8) | low);
        }

        public long ReadGTIN() => ReadMemoryLong(0, GtinAddress, 6, true);

        public long ReadSerial() => ReadMemoryLong(0, IdentificationNumberAddress, 8, true);

        /// <summary>
        /// A version that isExtended marks as extended gets its third part from bank 0 as well.
        /// </summary>
        public DriverSoftwareVersion ReadSwVersion(Func<DriverSoftwareVersion, bool> isExtended)
        {
            var baseVersion = new DriverSoftwareVersion(ReadMemory(0, FirmwareVersionAddress), ReadMemory(0, (byte)(FirmwareVersionAddress + 1)), null);
            if (isExtended?.Invoke(baseVersion) == true)
            {
                return new DriverSoftwareVersion(baseVersion.Major, baseVersion.Minor, ReadMemory(0, ExtendedVersionAddress));
            }
            return baseVersion;
        }

        /// <summary>
        /// The revision letter is the hardware version's major byte; 0 means none.
        /// </summary>
        public char? ReadProductRevision()
        {
            byte revision = ReadMemory(0, HardwareVersionAddress);
            return revision == 0 ? (char?)null : (char)revision;
        }

        public MemMapVersions ReadMemoryMapVersions()
        {
            return new MemMapVersions(false, true, ReadMemory(0, MapVersionAddress), ReadMemory(0, (byte)(MapVersionAddress + 1)), null, null);
        }

        public uint ReadNumberOfLogical_CGUnit() => ReadMemory(0, LogicalUnitCountAddress);

        public uint ReadLogical_CGUnitIndex() => ReadMemory(0, LogicalUnitIndexAddress);
    }

    /// <summary>
    /// Unlocks memory banks on first use and locks them all again at the end, by writing the lock
    /// byte at address 2 of each bank.
    /// </summary>
    public class DaliBankOpener
    {
        private const byte LockByteAddress = 0x02;
        private const byte Unlocked = 0x55;
        private const byte Locked = 0xFE;

        private readonly IDaliEndpoint endpoint;
        private readonly List<byte> openBanks = new List<byte>();

        public DaliBankOpener(IDaliEndpoint endpoint)
        {
            this.endpoint = endpoint;
        }

        public void OpenBank(byte bank)
        {
            if (!openBanks.Contains(bank))
            {
                endpoint.WriteMemory(bank, LockByteAddress, Unlocked);
                openBanks.Add(bank);
            }
        }

        public void CloseAllBanks()
        {
            foreach (byte bank in openBanks)
            {
                endpoint.WriteMemory(bank, LockByteAddress, Locked);
            }
            openBanks.Clear();
        }
    }
}
