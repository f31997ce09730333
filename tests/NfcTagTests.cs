/*
 * Checks the NFC layer from file-backed tags upward. It covers the adapter listing both tag kinds
 * with their identity, block writes persisting to a tag file, and a whole-buffer write giving up
 * on a refused block. It also covers staged buffer changes being turned into whole blocks that
 * skip protected ones.
 */
using driver_config_common.Ports;
using driver_config_common.src.Driver;
using driver_config_common.src.Driver.DeviceParameterMaps;
using driver_config_common.src.DriverInterfaces.NFC;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class NfcTagTests
    {
        [Fact]
        public void FileAdapterListsTheTagsOfBothKindsWithTheirIdentity()
        {
            using (var env = new TestEnvironment())
            {
                env.AddTag(TestEnvironment.StTag);
                env.AddTag(TestEnvironment.NlmTag);

                // The tags folder shows up as a single port, which must be an NFC port.
                var port = Assert.IsAssignableFrom<IPortNFC>(Assert.Single(env.PortWatcher.getPorts()));
                var tags = port.GetElvotraTags();
                // Index 0 is the ST tag and index 1 the NLM tag.
                Assert.Equal(2, tags.Count);

                Assert.Equal(4012345000016, tags[0].GetGtin(false));
                Assert.Equal(10000001, tags[0].GetSerial(false));
                Assert.Equal(new DriverSoftwareVersion(2, 9, null), tags[0].GetSwVersion(false));
                Assert.Equal(1u, tags[0].GetMapVersions(false).major);

                Assert.Equal(4012345000023, tags[1].GetGtin(false));
                Assert.Equal(20000001, tags[1].GetSerial(false));
                Assert.True(tags[1].GetMapVersions(false).IsNLMMap);
                Assert.Equal(ParameterMap.Map_Type.NLM, env.ParameterMapLoader.GetParameterMap(tags[1].GetMapVersions(false)).MapType);
            }
        }

        [Fact]
        public void StTagWithoutAReadableGtinIsRefused()
        {
            using (var env = new TestEnvironment())
            {
                string tag = env.AddTag(TestEnvironment.StTag);
                // Byte 16 starts the GTIN string; a letter there makes it unreadable.
                File.WriteAllText(tag, File.ReadAllText(tag).Replace("52, 48, 49, 50", "65, 48, 49, 50"));

                var elvotraTag = ((IPortNFC)env.PortWatcher.getPorts()[0]).GetElvotraTags().Single();
                Assert.Throws<TagException>(() => elvotraTag.GetGtin(false));
            }
        }

        [Fact]
        public void WritingATagBlockChangesTheFile()
        {
            using (var env = new TestEnvironment())
            {
                string tag = env.AddTag(TestEnvironment.NlmTag);
                var isoTag = new ISOTagFileDouble(new FileInfo(tag));

                Assert.Equal((uint)FeigResult.SUCCESS, isoTag.Write(5, new byte[] { 1, 2, 3, 4 }));

                // A second double over the same file reads the block back, so the write reached
                // the file and not only memory.
                Assert.Equal((uint)FeigResult.SUCCESS, new ISOTagFileDouble(new FileInfo(tag)).Read(5, out byte[] block));
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, block);
                // The data array keeps its 52 entries, so the write replaced block 5 rather than
                // growing the file.
                Assert.Equal(52, Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(tag))["data"].Count());
            }
        }

        /// <summary>
        /// Tag double whose UID carries the compatible prefix and whose reads succeed, but every
        /// block write reports failure.
        /// </summary>
        private class RefusesWrites : I_ISOTag, ITagPreparer
        {
            public string Uid => ElvotraInfineonTag.CompatibleUidStart + "0000";
            public bool ResetToReady() => true;
            public byte GetLastISOErrorCode() => 0;
            public uint Read(byte blockAddress, out byte[] data) { data = new byte[4]; return (uint)FeigResult.SUCCESS; }
            public uint Write(byte blockAddress, byte[] data) => (uint)FeigResult.FAIL;
            public bool PrepareRead() => true;
            public bool PrepareWrite() => true;
        }

        [Fact]
        public void ARefusedBlockFailsTheNlmTagWrite()
        {
            var tag = new RefusesWrites();
            // One refused block is enough for the whole-buffer write to return false.
            Assert.False(new ElvotraInfineonTag(tag, tag).WriteFullBuffer(new Dictionary<uint, byte[]> { [0] = new byte[4] }));
        }

        [Fact]
        public void ABufferReadsItsPendingWrites()
        {
            var buffer = new NFCBuffer(new List<byte> { 0, 0, 0 });
            // With the flag set, the high byte 0x12 goes to address 1 and the low byte 0x34 to
            // address 2, as the read-back shows.
            buffer.WriteMemory16(1, 0x1234, true);
            buffer.WriteMemory(2, (byte)(buffer.ReadMemory(2) | 0x80));

            // 0x34 | 0x80 is 0xB4, so the 16-bit read sees the staged OR on top of the staged
            // word, while the original buffer stays all zero.
            Assert.Equal(0x12B4, buffer.ReadMemory16(1, true));
            Assert.Equal(new byte[] { 0, 0, 0 }, buffer.GetFullOriginalBuffer());
        }

        [Fact]
        public void OnlyChangedBlocksOutsideTheProtectedOnesAreWritten()
        {
            var original = Enumerable.Range(0, 16).Select(i => (byte)i).ToList();
            var changes = new Dictionary<uint, byte> { [1] = 0xA1, [5] = 0xA5, [6] = 0xA6, [13] = 0xAD };
            var protectedBlocks = new BlockProtector().GetReadOnly(false, null);   // Infineon: blocks 12 and 3

            // With 4-byte blocks, changes at 1, 5, 6 and 13 fall in blocks 0, 1, 1 and 3; block 3
            // is protected, so only blocks 0 and 1 are written, each filled with the original
            // bytes around the changes.
            var blocks = new BufferWriteOptimizer(4).CalculateBlocksToWrite(original, changes, protectedBlocks);

            Assert.Equal(new uint[] { 0, 1 }, blocks.Keys);
            Assert.Equal(new byte[] { 0, 0xA1, 2, 3 }, blocks[0]);
            Assert.Equal(new byte[] { 4, 0xA5, 0xA6, 7 }, blocks[1]);
            Assert.Equal(new uint[] { 0 }, new BlockProtector().GetReadOnly(true, false));
        }
    }
}
