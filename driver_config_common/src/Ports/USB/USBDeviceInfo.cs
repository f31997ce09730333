/*
 * Immutable holder of a USB device's ID, path and description, which CompatibleUSBAdapter copies.
 */
namespace driver_config_common.src.Ports.USB
{
    public class USBDeviceInfo
    {
        public USBDeviceInfo(string deviceID, string path, string description)
        {
            DeviceID = deviceID;
            Path = path;
            Description = description;
        }
        public string DeviceID { get; private set; }
        public string Path { get; private set; }
        public string Description { get; private set; }
    }
}
