using FEDM.Core.Utility;
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;

namespace driver_config_common.src.Ports.USB
{
    /// <summary>
    /// Keeps a snapshot of attached compatible USB adapters. The snapshot is refreshed by WMI
    /// creation and deletion events for Win32_USBControllerDevice.
    /// </summary>
    public class USBWatcher : IDisposable
    {
        public event PortsUpdateCallback PortsUpdated;

        #region Private fields

        // Currently available devices
        private List<CompatibleUSBAdapter> availableDevices;
        // Add and remove events arrive on separate watcher threads; one rescan runs at a time.
        private readonly object rescanLock = new object();
        // USB management event watchers
        ManagementEventWatcher deviceAddedWatcher;
        ManagementEventWatcher deviceRemovedWatcher;

        #endregion

        #region Constructor / destructor

        public USBWatcher()
        {
            // The list is filled before the watchers start, so GetUSBAdapters never returns null.
            availableDevices = FindCompatibleDevices();
            CreateWatchers();
        }

        ~USBWatcher()
        {
            Dispose(false);
        }

        #endregion

        #region API

        /// <summary>
        /// Get the backed up USB adapter list.
        /// </summary>
        /// <returns>Recently updated USB adapter list.</returns>
        public List<CompatibleUSBAdapter> GetUSBAdapters()
        {
            // The list object is replaced on each refresh rather than changed in place. A caller
            // holding it keeps a consistent snapshot but must call again to see updates.
            return availableDevices;
        }

        #endregion

        #region Device list update methods

        private void CreateWatchers()
        {
            ManagementScope scope = new ManagementScope(@"root\CIMV2");
            scope.Options.EnablePrivileges = true;

            try
            {
                // Add event watcher
                WqlEventQuery query = new WqlEventQuery();
                query.EventClassName = "__InstanceCreationEvent";
                // WMI polls for these events every 3 seconds, so a plug or unplug can be reported
                // up to about 3 seconds late.
                query.WithinInterval = new TimeSpan(0, 0, 3);
                query.Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'";
                deviceAddedWatcher = new ManagementEventWatcher(scope, query);
                deviceAddedWatcher.EventArrived += new EventArrivedEventHandler(DeviceAddRemove);
                deviceAddedWatcher.Start();

                // Remove event watcher
                query = new WqlEventQuery();
                query.EventClassName = "__InstanceDeletionEvent";
                query.WithinInterval = new TimeSpan(0, 0, 3);
                query.Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'";
                deviceRemovedWatcher = new ManagementEventWatcher(scope, query);
                deviceRemovedWatcher.EventArrived += new EventArrivedEventHandler(DeviceAddRemove);
                deviceRemovedWatcher.Start();
            }
            catch
            {
                // If the second watcher fails, the first one is already running. It is released
                // before the exception propagates, so a failed constructor leaves no watcher
                // behind.
                DeleteWatchers();
                throw;
            }
        }

        private void DeleteWatchers()
        {
            deviceRemovedWatcher?.Dispose();
            deviceRemovedWatcher = null;
            deviceAddedWatcher?.Dispose();
            deviceAddedWatcher = null;
        }

        /// <summary>
        /// Event handler for device added and removed -events.
        /// Updates the list of compatible devices.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="e">USB device added or removed.</param>
        private void DeviceAddRemove(object sender, EventArrivedEventArgs e)
        {
            bool changed;
            lock (rescanLock)
            {
                // Notify subscribers about device change (only if compatible devices removed or added).
                int previous_device_count = availableDevices.Count;
                // This runs on the WMI event thread. The whole device list is rescanned on every add
                // or remove event, including events for devices that are not compatible.
                availableDevices = FindCompatibleDevices();
                // Only a change in count raises PortsUpdated. If one adapter is swapped for another
                // between two events, the count stays the same and nothing is raised.
                changed = previous_device_count != availableDevices.Count;
            }
            if (changed)
            {
                PortsUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Finds compatible USB devices (RFID and DALI).
        /// </summary>
        /// <returns>List of compatible devices.</returns>
        private List<CompatibleUSBAdapter> FindCompatibleDevices()
        {
            List<CompatibleUSBAdapter> devList = new List<CompatibleUSBAdapter>();
            foreach (USBDeviceInfo info in AllUSBDevices)
            {
                // Paths are compared in lower case, and the first matching pattern decides the
                // type. Only the Elvotra510 pattern also requires the hid# segment.
                if (info.Path.ToLower().Contains("hid#vid_16eb&pid_0510"))
                {
                    devList.Add(new CompatibleUSBAdapter(info, USBDevice.Elvotra510));
                }
                else if (info.Path.ToLower().Contains("vid_0ab1&pid_0002"))
                {
                    devList.Add(new CompatibleUSBAdapter(info, USBDevice.FeigMR102));
                }
                else if (info.Path.ToLower().Contains("vid_0ab1&pid_0003"))
                {
                    devList.Add(new CompatibleUSBAdapter(info, USBDevice.FeigCPR30));
                }
            }
            return devList;
        }


        #endregion
        #region USB Device Detection

        /// <summary>
        /// Returns a list of USB devices connected to the PC.
        /// </summary>
        /// <returns>Returns a list of {Device InterfaceClassGuid, DevicePath, DeviceID, Device Description} in the System.Collections.Generic.List form.</returns>
        private static List<USBDeviceInfo> AllUSBDevices
        {
            get
            {
                List<USBDeviceInfo> devices = new List<USBDeviceInfo>();
                Dictionary<string, ManagementObject> deviceList = new Dictionary<string, ManagementObject>();

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"Select * From Win32_PnPEntity"))
                using (ManagementObjectCollection entities = searcher.Get())
                {
                    foreach (ManagementObject mo in entities)
                    {
                        // Keyed by PNPDeviceID so that the controller links below can be resolved
                        // to their entity and description.
                        deviceList.Add(mo.Properties["PNPDeviceID"].Value.ToString(), mo);
                    }
                }

                ManagementObjectCollection USBControllerDeviceCollection;
                using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBControllerDevice"))
                {
                    USBControllerDeviceCollection = searcher.Get();
                }

                List<string> ids = new List<string>();
                foreach (var device in USBControllerDeviceCollection)
                {
                    // Non-USB-Devices also appear in this WMI/CIM, which are removed by the following process of elimination.
                    string USBInfMarker = ".DeviceID=";
                    // Dependent is a WMI reference path. For a value ending in
                    // .DeviceID="A\\B\\C", the id becomes A\B\C, the form PNPDeviceID uses.
                    string fullDevInfo = device.GetPropertyValue("Dependent").ToString();

                    // [device id] equals to the part after "Dependent", and is modified to end with "\\"
                    var id = fullDevInfo.Substring(fullDevInfo.IndexOf(USBInfMarker) + USBInfMarker.Length).Replace(@"""", "").Replace(@"\\", @"\");
                    ids.Add(id);
                    device.Dispose();
                }

                USBControllerDeviceCollection.Dispose();

                foreach (var id in ids)
                {
                    ManagementObject d;

                    // Ids without a matching Win32_PnPEntity are skipped.
                    if (deviceList.TryGetValue(id, out d))
                    {
                        Guid guid = Guid.Empty;
                        NativeMethods.HidD_GetHidGuid(ref guid);
                        // For example, id A\B\C gives \\?\a#b#c#{guid}, where guid is the HID
                        // interface class GUID.
                        string devicePath = @"\\?\" + String.Format("{0}#{1}", id.ToLower().Replace(@"\", "#"), "{" + guid.ToString() + @"}");
                        string description = (string)d.GetPropertyValue("Description");

                        devices.Add(new USBDeviceInfo(id, devicePath, description));
                    }
                }

                foreach (ManagementObject mo in deviceList.Values)
                {
                    mo.Dispose();
                }

                return devices;
            }
        }
        #endregion

        #region Dispose pattern
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    deviceRemovedWatcher?.Dispose();
                    deviceAddedWatcher?.Dispose();
                }
                disposed = true;
            }
        }
        #endregion
    }
}
