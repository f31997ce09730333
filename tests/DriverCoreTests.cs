/*
 * Covers the driver core without hardware. The tests load saved configurations in both file
 * formats, upload to an NFC buffer, read it back and verify, and look up parameter map files. They
 * also check the precedence of device description files and the filtering of feature group scripts
 * by type. File-based tests run inside a TestEnvironment whose Root holds the files they write,
 * while the input data comes from sample files.
 */
using driver_config_common.src.Driver;
using driver_config_common.src.Driver.Config;
using driver_config_common.src.Driver.IO;
using driver_config_common.src.Driver.IO.InfineonNLM;
using driver_config_common.src.Driver.ParameterMaps;
using driver_config_common.src.DriverInterfaces;
using driver_config_common.src.DriverInterfaces.NFC;
using NPP;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class DriverCoreTests
    {
        [Fact]
        public void SavedConfigurationsLoadInBothFormats()
        {
            using (var env = new TestEnvironment())
            {
                var v2 = new Configuration(TestEnvironment.Sample(TestEnvironment.StConfiguration));
                // A V2 sample loads as it is, so RequiredConversion stays false, and values come
                // back as long.
                Assert.Equal("4012345000016", v2.Gtin);
                Assert.False(v2.RequiredConversion);
                Assert.Equal(700L, v2.Parameters[DriverMode.Default][GroupInstance.Instance1].GetValue("outputCurrent"));

                // A formatVersion 1 file keeps its parameters in one flat object; loading converts
                // it into the per-mode, per-instance layout and sets RequiredConversion.
                var v1 = new Configuration(env.WriteFile("v1.json",
                    "{\"gtin\": \"4012345000016\", \"swVersion\": \"---\", \"formatVersion\": 1, \"parameters\": {\"outputCurrent\": 500}}"));
                Assert.True(v1.RequiredConversion);
                // The swVersion "---" loads as null.
                Assert.Null(v1.SwVersion);
                // For a single-mode product the flat values go to Default mode under Instance1.
                Assert.Equal(500L, v1.Parameters[DriverMode.Default][GroupInstance.Instance1].GetValue("outputCurrent"));

                // The two-mode product keeps its Default-mode parameters under Instance0, as a V2 load does.
                var v1TwoModes = new Configuration(env.WriteFile("v1cfd.json",
                    "{\"gtin\": \"6418488577800\", \"swVersion\": \"---\", \"formatVersion\": 1, \"parameters\": {\"cloLifeTime\": 50, \"minLevel\": 1}}"));
                Assert.Equal(50L, v1TwoModes.Parameters[DriverMode.Default][GroupInstance.Instance0].GetValue("cloLifeTime"));
                // The flat values are split by mode: cloLifeTime goes to Default under Instance0,
                // and minLevel goes to TunableWhite under Instance1.
                Assert.Equal(1L, v1TwoModes.Parameters[DriverMode.TunableWhite][GroupInstance.Instance1].GetValue("minLevel"));
            }
        }

        [Fact]
        public void UnusableConfigurationFilesFailWithTheirError()
        {
            using (var env = new TestEnvironment())
            {
                var missing = Assert.Throws<ConfigurationLoadFailedException>(() => new Configuration(Path.Combine(env.Root, "missing.json")));
                // A path with no file gives FileNotFound rather than IllegalFile.
                Assert.Equal(ConfigurationLoadError.FileNotFound, missing.Error);

                // Unterminated JSON is IllegalFile.
                var broken = Assert.Throws<ConfigurationLoadFailedException>(() => new Configuration(env.WriteFile("broken.json", "[1, 2")));
                Assert.Equal(ConfigurationLoadError.IllegalFile, broken.Error);

                var badVersion = Assert.Throws<ConfigurationLoadFailedException>(() => new Configuration(env.WriteFile("version.json",
                    "{\"gtin\": \"1\", \"swVersion\": \"x\", \"formatVersion\": 2, \"parameters\": {}}")));
                // A file that claims formatVersion 2 but has the flat version 1 shape is rejected
                // as IllegalFile, not converted.
                Assert.Equal(ConfigurationLoadError.IllegalFile, badVersion.Error);
            }
        }

        [Fact]
        public void ConfigurationWrittenIntoABufferReadsBackEqual()
        {
            using (var env = new TestEnvironment())
            {
                // LoadFiles fills env.Files, whose feature groups and device descriptions the
                // following steps read.
                env.Files.LoadFiles();
                var provider = env.Factory.CreateProductDescriptionProvider(env.Files);
                var store = env.Factory.CreateStore(env.Files);
                var featureGroups = env.Files.deviceDescriptions.featureGroups;
                var description = provider.GetDeviceInfo(4012345000016, null);
                var configuration = new Configuration(TestEnvironment.Sample(TestEnvironment.StConfiguration));
                var modeConfigs = new MainConfigLoader(store, env.Parser, featureGroups).LoadConfigFromFile(configuration, description.ModeDescriptions, false);
                var map = env.ParameterMapLoader.GetParameterMap(new MemMapVersions(false, true, 1, 0, null, null));

                // The sample tag's content is the starting buffer.
                var tagData = TestEnvironment.TagData(TestEnvironment.Sample("DCT-tags/" + TestEnvironment.StTag)).Select(b => (byte)b).ToList();
                var buffer = new NFCBuffer(tagData);
                var uploader = CommandLine.CreateUploader(description, env.Files, store, env.Parser, new DriverModeFinder());
                // UploadTo returns success and the modes it wrote, which the verification below
                // compares against.
                var (success, modes) = uploader.UploadTo(description, modeConfigs, new HardwareInterfaces(null, buffer), ParameterAccessibility.AllParametersAccessible, map);
                Assert.True(success);
                // Only addresses 200 and 201 change, where the command line test finds the 700 mA
                // output current.
                Assert.Equal(new uint[] { 200, 201 }, buffer.GetBufferModifications().Keys);

                var written = buffer.GetFullOriginalBuffer();
                // Applying the recorded modifications onto the original bytes rebuilds what the
                // tag would hold after the upload.
                foreach (var change in buffer.GetBufferModifications())
                {
                    written[(int)change.Key] = change.Value;
                }
                IUniversalParameterDownloader downloader = new UniversalParameterDownloader(store, new InfineonParameterLoader(), env.Parser, featureGroups, new AvailableModeCalculator());
                // A read without statistics leaves the description's own groups as they were.
                var groups = description.ModeDescriptions[DriverMode.Default][GroupInstance.Instance1].Groups;
                groups.Add("Stats");
                var readBack = downloader.ReadMainConfig(description, new HardwareInterfaces(null, new NFCBuffer(written)),
                    ParameterAccessibility.AllParametersAccessible, null, false, true, map, null);

                // The value read back from the rebuilt buffer equals the uploaded 700.
                Assert.Equal(700, readBack[DriverMode.Default][GroupInstance.Instance1].GetValue("outputCurrent"));
                Assert.Contains("Stats", groups);
                var verifier = new ConfigurationVerifier(description.ModeDescriptions);
                // Item1 of DoVerifyOf is the overall result, true when the uploaded and read-back
                // values agree.
                Assert.True(verifier.DoVerifyOf(modeConfigs, modes, readBack, DriverMode.Default, null).Item1);

                var blank = downloader.ReadMainConfig(description, new HardwareInterfaces(null, new NFCBuffer(tagData)),
                    ParameterAccessibility.AllParametersAccessible, null, false, true, map, null);
                // Reading the untouched sample tag must fail verification, which shows the check
                // notices the difference.
                Assert.False(verifier.DoVerifyOf(modeConfigs, modes, blank, DriverMode.Default, null).Item1);
            }
        }

        [Fact]
        public void FreedomMapFileIsNamedByItsProductAndStructure()
        {
            using (var env = new TestEnvironment())
            {
                string folder = Path.Combine(env.Root, "ParameterMemoryMaps", "Freedom");
                Directory.CreateDirectory(folder);
                // The copy is named from product 70000 and structure 2.
                File.Copy(TestEnvironment.Sample("ParameterMemoryMaps/Parameters_1_0.json"), Path.Combine(folder, "Parameters_70000_2.json"));

                // (2UL << 32) | 70000 carries 2 in the upper 32 bits and 70000 in the lower, the
                // pair that names Parameters_70000_2.json.
                var map = new ParameterMapLoader(env.Root).GetParameterMap(new MemMapVersions(false, true, 9, 9, (2UL << 32) | 70000, null));
                Assert.NotEmpty(map.Parameters);
            }
        }

        [Fact]
        public void DeviceDescriptionsComeFromTheOverrideThenTheUsersCopyThenTheInstalledOne()
        {
            using (var env = new TestEnvironment())
            {
                string installed = File.ReadAllText(TestEnvironment.Sample("devices.json"));
                env.Files.LoadFiles();
                Assert.False(env.Files.overrideDeviceDescriptions);
                // With only the installed file present, no override is flagged, and its two
                // devices load.
                Assert.Equal(2, env.Files.deviceDescriptions.devices.Count);

                // A user's readable copy takes precedence over the installed file on the next
                // LoadFiles.
                File.WriteAllText(env.FileNames.ReadableDeviceConfigPath, installed.Replace("4012345000023", "4012345000030"));
                env.Files.LoadFiles();
                Assert.Contains("4012345000030", env.Files.deviceDescriptions.devices.Keys);

                bool updated = false;
                // Subscribed after two loads, so only the override load can set the flag.
                env.Files.OnFilesUpdated += () => updated = true;
                // The override file takes precedence over the user's copy and sets
                // overrideDeviceDescriptions.
                File.WriteAllText(env.FileNames.OverrideDeviceConfigPath, installed.Replace("4012345000023", "4012345000047"));
                env.Files.LoadFiles();
                Assert.True(env.Files.overrideDeviceDescriptions);
                Assert.True(env.Files.has_loaded);
                Assert.True(updated);
                Assert.Contains("4012345000047", env.Files.deviceDescriptions.devices.Keys);
            }
        }

        [Fact]
        public void ScriptGroupSelectionFiltersByGroupType()
        {
            // The ScriptGroup contents play no part here; only the group types are filtered.
            var scripts = new ScriptGroup(null, null, null);
            var store = new FeaturegroupTransactionInfoStore(new Dictionary<string, FeaturegroupTransactionInfoStore.FeatureGroupTransactionInfo>
            {
                ["regular"] = new FeaturegroupTransactionInfoStore.FeatureGroupTransactionInfo(scripts, null, driver_config_common.src.Driver.Features.FeatureGroup.GroupType.Regular),
                ["shown"] = new FeaturegroupTransactionInfoStore.FeatureGroupTransactionInfo(scripts, null, driver_config_common.src.Driver.Features.FeatureGroup.GroupType.RegularDisplayedInSmartData),
                ["smart"] = new FeaturegroupTransactionInfoStore.FeatureGroupTransactionInfo(scripts, null, driver_config_common.src.Driver.Features.FeatureGroup.GroupType.SmartData),
            });
            var all = new[] { "regular", "shown", "smart", "unknown" };

            // All returns three of the four identifiers because "unknown" has no entry.
            Assert.Equal(3, store.GetTxInfoMatchingMultipleGroupIdentifiers(all, ScriptGroupSelection.All).Count);
            // NoSmartData leaves two of the three known groups, and each Only selection keeps
            // exactly one.
            Assert.Equal(2, store.GetTxInfoMatchingMultipleGroupIdentifiers(all, ScriptGroupSelection.NoSmartData).Count);
            Assert.Single(store.GetTxInfoMatchingMultipleGroupIdentifiers(all, ScriptGroupSelection.OnlySmartData));
            Assert.Single(store.GetTxInfoMatchingMultipleGroupIdentifiers(all, ScriptGroupSelection.OnlyRegular));
        }
    }
}
