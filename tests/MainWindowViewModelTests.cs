/*
 * Drives the main window view model through a TestEnvironment whose file-backed NFC adapter, file
 * selector and message sink take the place of hardware and dialogs. Each test loads a sample
 * configuration and switches a write mode on through a command. It then polls the view model's
 * status lists until the background programming shows up, and checks the product, serial, written
 * bytes or log lines that result.
 */
using driver_config_common;
using System.IO;
using System.Linq;
using Xunit;
using ZalviRel;

namespace Tests
{
    public class MainWindowViewModelTests
    {
        [Fact]
        public void AutomaticWriteModeProgramsADriverOfTheLoadedConfiguration()
        {
            using (var env = new TestEnvironment())
            {
                string tag = env.AddTag(TestEnvironment.StTag);
                var vm = env.CreateViewModel();
                // Before anything is loaded, the adapter found in the tags folder is already
                // reported as selected.
                Assert.Equal(LanguageDefinition.NfcAdapterSelected, vm.AdapterLabel);

                env.FileSelector.OpenPath = TestEnvironment.Sample(TestEnvironment.StConfiguration);
                vm.LoadConfigurationCommand.Execute(null);
                Assert.Equal("LED driver 350-1050 mA, ST tag", vm.ProductName);
                Assert.Equal("st_driver_700mA", vm.ConfigurationName);

                env.Click(vm.AutomaticWriteModeCommand);
                Assert.True(vm.AutomaticWriteMode);
                // Programming runs in the background, so the test polls until the status list
                // shows the tag's serial with the OK text.
                env.WaitFor(() => vm.NFCShortStatusBoxItems.Contains("10000001: " + LanguageDefinition.NfcOk));
                Assert.Equal("10000001", vm.SerialNumber);
                // The loaded 700 mA current is stored little-endian at tag bytes 200 and 201: 700
                // & 0xFF is 188 and 700 >> 8 is 2.
                Assert.Equal(new[] { 700 & 0xFF, 700 >> 8 }, TestEnvironment.TagData(tag).Skip(200).Take(2));

                env.Click(vm.AutomaticWriteModeCommand);
                Assert.False(vm.AutomaticWriteMode);
            }
        }

        [Fact]
        public void UnusableConfigurationGivesTheFailureMessage()
        {
            using (var env = new TestEnvironment())
            {
                var vm = env.CreateViewModel();
                // Truncated JSON that cannot be parsed.
                env.FileSelector.OpenPath = env.WriteFile("broken.json", "{ \"gtin\": ");

                vm.LoadConfigurationCommand.Execute(null);

                // Exactly one failure message is shown, and with no product loaded the automatic
                // mode refuses to switch on.
                Assert.Equal(new[] { LanguageDefinition.NotificationNppConfigLoadFail }, env.Messages.Messages);
                Assert.Null(vm.ProductName);
                env.Click(vm.AutomaticWriteModeCommand);
                Assert.False(vm.AutomaticWriteMode);
            }
        }

        [Fact]
        public void BatchModeStopsWhenTheTotalIsProgrammed()
        {
            using (var env = new TestEnvironment())
            {
                string first = env.AddTag(TestEnvironment.NlmTag);
                var vm = env.CreateViewModel();
                env.FileSelector.OpenPath = TestEnvironment.Sample(TestEnvironment.NlmConfiguration);
                vm.LoadConfigurationCommand.Execute(null);
                // A batch of two drivers; the mode should end by itself once two are programmed.
                env.BatchSize.Settings = new BatchSizeSettings(2, false, 0);

                env.Click(vm.AutomaticBatchWriteModeCommand);
                Assert.True(vm.AutomaticBatchWriteMode);
                env.WaitFor(() => vm.NFCShortStatusBoxItems.Count == 1);

                // The next driver, with its own serial, replaces the first on the adapter.
                File.Delete(first);
                // The replace edits the sample's data so this tag carries a different serial, as
                // the expected 20000002 shows.
                File.WriteAllText(Path.Combine(env.TagsFolder, "nlm", "second.json"),
                    File.ReadAllText(TestEnvironment.Sample("DCT-tags/" + TestEnvironment.NlmTag)).Replace("1, 49, 45, 1", "1, 49, 45, 2"));
                // The mode turning itself off marks the end of the batch, after the second tag has
                // been written.
                env.WaitFor(() => !vm.AutomaticBatchWriteMode);

                Assert.Equal(new[] { "20000001: OK", "20000002: OK" }, vm.NFCShortStatusBoxItems);
                Assert.Contains(vm.NFCstatusBoxItems, m => m.EndsWith(LanguageDefinition.NfcWriteBatchReady));
            }
        }

        [Fact]
        public void LogFileGetsALinePerProgrammedDriver()
        {
            using (var env = new TestEnvironment())
            {
                env.AddTag(TestEnvironment.StTag);
                var vm = env.CreateViewModel();
                env.FileSelector.SavePath = Path.Combine(env.Root, "upload.csv");

                vm.NFCLogFileCommand.Execute(null);
                Assert.True(vm.NFCWriteLogFile);
                Assert.Equal("upload.csv", vm.NFCLogFileNameUI);

                env.ProgramInAutomaticWriteMode(vm, TestEnvironment.StConfiguration);
                vm.NFCLogFileCommand.Execute(null);
                Assert.False(vm.NFCWriteLogFile);

                var lines = File.ReadAllLines(env.FileSelector.SavePath);
                // A header line plus one line for the single programmed driver, whose
                // semicolon-separated fields end with serial, product name, configuration name and
                // result.
                Assert.Equal(2, lines.Length);
                Assert.StartsWith("TPP log file: ", lines[0]);
                Assert.EndsWith(";10000001;LED driver 350-1050 mA, ST tag;st_driver_700mA;OK", lines[1]);
            }
        }
    }
}
