/*
 * Tests the DALI endpoint, the bank opener and the mapped-parameter path against GearOnBus, an
 * in-memory gear that interprets the frames DaliPortHelper sends. Assertions look straight into
 * the gear's banks, so they show which bytes really reached memory.
 */
using driver_config_common.Ports;
using driver_config_common.src.Driver;
using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.DeviceParameterMaps;
using driver_config_common.src.Driver.IO;
using driver_config_common.src.DriverInterfaces;
using driver_config_common.src.DriverInterfaces.DALI;
using System;
using System.Collections.Generic;
using Xunit;

namespace Tests
{
    public class DaliTests
    {
        /// <summary>
        /// A DALI adapter with one control gear behind it, answering from its memory banks the way
        /// IEC 62386-102 describes: DTR1 selects the bank, DTR0 the address, and a bank other than
        /// 0 takes writes only while its lock byte (address 2) holds 0x55.
        /// </summary>
        private class GearOnBus : ICompatibleDaliPort
        {
            /// <summary>
            /// Only banks 0 and 1 exist; selecting any other bank throws KeyNotFoundException.
            /// </summary>
            public readonly Dictionary<byte, byte[]> Banks = new Dictionary<byte, byte[]> { [0] = new byte[256], [1] = new byte[256] };
            private byte dtr0, dtr1;
            private bool writeEnabled;
            private byte[] reply;

            public event DaliActivityCallback DaliTransactionHappened;
            public string PortName => "test";

            public void Send(byte[] frame)
            {
                // frame[0] is never read; frame[1] is the address or special command byte, and
                // frame[2] is its operand.
                byte address = frame[1], data = frame[2];
                // Every frame resets the reply, so Recv after anything but a read returns the
                // single byte 0.
                reply = new byte[] { 0 };
                switch (address)
                {
                    case Constants.Addressing_Commands.SET_CONTENT_DTR0: dtr0 = data; return;
                    case Constants.Addressing_Commands.SET_CONTENT_DTR1: dtr1 = data; return;
                    case Constants.Addressing_Commands.WRITE_MEMORY_LOCATION_NO_REPLY:
                        byte[] bank = Banks[dtr1];
                        // Address 2 is always writable so the lock can be set. Every other
                        // address, in bank 0 too, takes a write only while byte 2 holds 0x55, and
                        // nothing is written before ENABLE_WRITE_MEMORY.
                        if (writeEnabled && (dtr0 == 2 || bank[2] == 0x55))
                        {
                            bank[dtr0] = data;
                        }
                        // DTR0 advances even when the write is dropped, so later bytes of a run
                        // keep their addresses.
                        dtr0++;
                        return;
                }
                // The address byte is not checked, so the gear answers every device address, and
                // write enabling is never cleared.
                if (data == Constants.ENABLE_WRITE_MEMORY)
                {
                    writeEnabled = true;
                }
                else if (data == Constants.READ_MEMORY_LOCATION)
                {
                    // The answer travels in the second byte, and DTR0 advances as on real gear.
                    reply = new byte[] { 0, Banks[dtr1][dtr0++] };
                }
            }

            public byte[] Recv() => reply;
            public bool Open() => true;
            public void Close() { }
            public bool GetDevicePresent() => true;
            public string GetName() => PortName;
            public bool IsOpen() => true;
            public PortError GetLastError() => PortError.no_error;
            public void Dispose() { }
        }

        [Fact]
        public void EndpointReadsAndWritesMemoryBanks()
        {
            var gear = new GearOnBus();
            new byte[] { 0x03, 0xA6, 0x32, 0x66, 0x00, 0x57 }.CopyTo(gear.Banks[0], 3);   // GTIN 4012345000023
            var endpoint = new DaliEndpoint(new DaliPortHelper(gear), DaliNetwork.ShortAddressToDeviceAddress(1));

            Assert.Equal(4012345000023, endpoint.ReadGTIN());
            // Bytes 5 and 6 are 0x32 and 0x66, so the two byte orders give 0x3266 and 0x6632.
            Assert.Equal(0x3266, endpoint.ReadMemory16(0, 5, true));
            Assert.Equal(0x6632, endpoint.ReadMemory16(0, 5, false));

            endpoint.WriteMemory(1, 10, 0x42);
            // Byte 2 of bank 1 is 0, not 0x55, so the write is dropped.
            Assert.Equal(0, gear.Banks[1][10]);   // locked

            var opener = new DaliBankOpener(endpoint);
            opener.OpenBank(1);
            // Three bytes, most significant first, land as 1, 2, 3 at addresses 10 to 12.
            endpoint.WriteMemoryLong(1, 10, 0x010203, 3, true);
            opener.CloseAllBanks();
            Assert.Equal(new byte[] { 1, 2, 3 }, new ArraySegment<byte>(gear.Banks[1], 10, 3));
            Assert.Equal(0x010203, endpoint.ReadMemoryLong(1, 10, 3, true));
            // CloseAllBanks puts another value in the lock byte, so the bank is locked again.
            Assert.NotEqual(0x55, gear.Banks[1][2]);
        }

        [Fact]
        public void MappedParametersAreWrittenToTheirBankOverDali()
        {
            var gear = new GearOnBus();
            var endpoint = new DaliEndpoint(new DaliPortHelper(gear), DaliNetwork.ShortAddressToDeviceAddress(1));
            // LEVEL is reached through LEVEL_BYTE_0 and LEVEL_BYTE_1 at bank 1, addresses 20 and
            // 21; the trailing 2 and 0 match the JSON's version fields.
            var map = new ParameterMap("{\"MajorVersion\": 2, \"MinorVersion\": 0, \"Parameters\": ["
                + "{\"Name\": \"LEVEL_BYTE_0\", \"DaliBank\": 1, \"DaliAddress\": 20},"
                + "{\"Name\": \"LEVEL_BYTE_1\", \"DaliBank\": 1, \"DaliAddress\": 21}]}", 2, 0);
            var hw = new HardwareInterfaces(new Dictionary<string, IDaliEndpoint> { ["Instance1"] = endpoint }, null);

            var (parameters, daliEndpoint, closeBanks) = InstanceMappedParameterOperatorCreator.Create(hw, map, false, GroupInstance.Instance1);
            parameters.Write(new[] { "LEVEL" }, 0x1234);
            // closeBanks must run after the writes; it leaves 0xFE in the lock byte, as checked
            // below.
            closeBanks();

            Assert.Same(endpoint, daliEndpoint);
            Assert.Equal(0x1234, Convert.ToInt32(parameters.Read(new[] { "LEVEL" })));
            Assert.Equal(0xFE, gear.Banks[1][2]);
        }

        [Fact]
        public void ScriptValuesNamingADaliCommandResolveToItsByte()
        {
            var config = new InstanceConfig();
            Assert.Equal(Constants.QUERY_ACTUAL_LEVEL, config.GetValue("QUERY_ACTUAL_LEVEL"));
            // A name that is no DALI command throws NoValueFoundException instead of yielding a
            // default.
            Assert.Throws<NoValueFoundException>(() => config.GetValue("NOT_A_COMMAND"));
        }
    }
}
