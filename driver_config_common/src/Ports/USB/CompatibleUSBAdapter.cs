/*
 * Describes a detected USB adapter. It copies the identifying strings from a USBDeviceInfo and
 * records the device type. The two Feig reader types are labelled "NFC" and every other type
 * "USB".
 */
namespace driver_config_common.src.Ports.USB
{
    public class CompatibleUSBAdapter
    {
        public CompatibleUSBAdapter(USBDeviceInfo info, USBDevice dev)
        {
            Type = dev;
            DeviceID = info.DeviceID;
            Path = info.Path;
            Description = info.Description;
            if (dev == USBDevice.FeigMR102 || dev == USBDevice.FeigMR101)
            {
                DisplayName = "NFC";
            }
            else
            {
                DisplayName = "USB";
            }
        }

        /// <summary>
        /// Private setters, so every value is fixed by the constructor.
        /// </summary>
        public USBDevice Type { get; private set; }
        public string DeviceID { get; private set; }
        public string Path { get; private set; }
        public string Description { get; private set; }
        public string DisplayName { get; private set; }

    }
}
