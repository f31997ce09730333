/*
 * Tests the update of the device descriptions file against a local sample and against file URIs
 * that act as the server. A dispatcher that never runs its action lets the update go ahead without
 * a prompt, and an IFileNames wrapper swaps only the download address. The checks cover the
 * version comparison, the replacement of the user's copy with a backup of the old one, and the
 * results reported for an incompatible or unreachable source.
 */
using driver_config_common;
using driver_config_common.src.MVVM;
using driver_config_common.src.Updating;
using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// The prompt that asks whether to update is never shown, which the updater takes as yes.
        /// </summary>
        private class PromptAnsweredYes : IDispatcher
        {
            /// <summary>
            /// The action is dropped, so no prompt is ever shown.
            /// </summary>
            public void Dispatch(Action action) { }
        }

        /// <summary>
        /// The program's file names, with the device descriptions fetched from another address.
        /// </summary>
        private class ServerAt : IFileNames
        {
            private readonly IFileNames names;
            /// <summary>
            /// Only the device description address is replaced; every other name is forwarded to
            /// the wrapped instance.
            /// </summary>
            public ServerAt(IFileNames names, string deviceDescriptions) { this.names = names; cloud_deviceconfig_path = deviceDescriptions; }
            public string cloud_deviceconfig_path { get; }
            public string OverrideDeviceConfigPath => names.OverrideDeviceConfigPath;
            public string logging_path => names.logging_path;
            public string logging_file => names.logging_file;
            public string cloud_programversioninfo => names.cloud_programversioninfo;
            public string appAppdataFolder => names.appAppdataFolder;
            public string BackupDriverDescriptionsFolder => names.BackupDriverDescriptionsFolder;
            public string InstallationConfigFilesPath => names.InstallationConfigFilesPath;
            public string ReadableDeviceConfigPath => names.ReadableDeviceConfigPath;
        }

        [Fact]
        public void NewerDeviceDescriptionsReplaceTheUsersCopyAndLeaveABackup()
        {
            using (var env = new TestEnvironment())
            {
                var appNames = new Elvotra.TPPNames();
                var inquirer = new UpdateInquirer(env.FileNames, appNames);
                // The user's copy starts as the sample, at version 1.0.0.
                File.Copy(TestEnvironment.Sample("devices.json"), env.FileNames.ReadableDeviceConfigPath);

                var (need, _, localVersion) = inquirer.CheckForDevicesJsonUpdateNeed();
                Assert.Equal(UpdateInquirer.DevicesJsonUpdateNeed.UPDATE_AVAILABLE, need);
                Assert.Equal(new Version(1, 0, 0), localVersion);

                var updater = new Updater(env.FileNames, new PromptAnsweredYes(), appNames, inquirer);
                Assert.Equal(Updater.UpdateDevicesJsonResult.SUCCESS, updater.AutoUpdateDevicesJson());
                // Reloading the files shows the downloaded descriptions now in use.
                env.Files.LoadFiles();
                Assert.Equal(2, env.Files.deviceDescriptions.devices.Count);
                Assert.Contains("\"configVersion\": \"1.0.1\"", File.ReadAllText(env.FileNames.ReadableDeviceConfigPath));
                var backup = Assert.Single(Directory.GetFiles(env.FileNames.BackupDriverDescriptionsFolder));
                // The backup file name starts with the replaced version.
                Assert.StartsWith("devices.1.0.0_", Path.GetFileName(backup));

                // A second check and a second update both find the copy already current.
                Assert.Equal(UpdateInquirer.DevicesJsonUpdateNeed.ALREADY_LATEST, inquirer.CheckForDevicesJsonUpdateNeed().Item1);
                Assert.Equal(Updater.UpdateDevicesJsonResult.ALREADY_LATEST, updater.AutoUpdateDevicesJson());
            }
        }

        [Fact]
        public void UnusableServerAnswersAreReported()
        {
            using (var env = new TestEnvironment())
            {
                var appNames = new Elvotra.TPPNames();
                string incompatible = env.WriteFile("devices.json", "{\"configVersion\": \"9.0.0\", \"configAPIVersion\": 2}");
                // A file URI lets this local file act as the server's answer.
                var fromIncompatible = new UpdateInquirer(new ServerAt(env.FileNames, new Uri(incompatible).AbsoluteUri), appNames);
                Assert.Equal(UpdateInquirer.DevicesJsonUpdateNeed.ERROR_COMPATIBILITY, fromIncompatible.CheckForDevicesJsonUpdateNeed().Item1);

                // The address points into a folder that does not exist, so the download fails.
                var unreachable = new ServerAt(env.FileNames, new Uri(Path.Combine(env.Root, "missing", "devices.json")).AbsoluteUri);
                var updater = new Updater(unreachable, new PromptAnsweredYes(), appNames, new UpdateInquirer(unreachable, appNames));
                Assert.Equal(Updater.UpdateDevicesJsonResult.ERROR_DOWNLOAD, updater.AutoUpdateDevicesJson());
                // A failed download leaves no user copy behind.
                Assert.False(File.Exists(env.FileNames.ReadableDeviceConfigPath));
            }
        }
    }
}
