using System;
using System.Configuration;
using System.IO;

namespace driver_config_common
{
    /// <summary>
    /// Where the program keeps its files: the user's data under the roaming application data
    /// folder, the shipped data beside the program. The update server addresses come from the
    /// program's settings (appSettings cloud_programversioninfo and cloud_deviceconfig_path); an
    /// address that is not absolute is a file beside the program.
    /// </summary>
    public class FileNames : IFileNames
    {
        public FileNames(string product, Version version, IAppNames appNames)
        {
            InstallationConfigFilesPath = AppDomain.CurrentDomain.BaseDirectory;
            appAppdataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appNames.AppNameCompact);
            logging_path = Path.Combine(appAppdataFolder, "logs");
            logging_file = Path.Combine(logging_path, $"{product}_{version}.log");
            ReadableDeviceConfigPath = Path.Combine(appAppdataFolder, FileObjectStore.DeviceDescriptionsFileName);
            OverrideDeviceConfigPath = Path.Combine(appAppdataFolder, "devices_override.json");
            BackupDriverDescriptionsFolder = Path.Combine(appAppdataFolder, "backup");
            Directory.CreateDirectory(BackupDriverDescriptionsFolder);
            cloud_programversioninfo = SettingAddress("cloud_programversioninfo");
            cloud_deviceconfig_path = SettingAddress("cloud_deviceconfig_path");
        }

        public string OverrideDeviceConfigPath { get; }
        public string logging_path { get; }
        public string logging_file { get; }
        public string cloud_programversioninfo { get; }
        public string cloud_deviceconfig_path { get; }
        public string appAppdataFolder { get; }
        public string BackupDriverDescriptionsFolder { get; }
        public string InstallationConfigFilesPath { get; }
        public string ReadableDeviceConfigPath { get; }

        private string SettingAddress(string key)
        {
            string address = ConfigurationManager.AppSettings[key];
            if (address == null || Uri.IsWellFormedUriString(address, UriKind.Absolute))
            {
                return address;
            }
            return new Uri(Path.Combine(InstallationConfigFilesPath, address)).AbsoluteUri;
        }
    }
}
