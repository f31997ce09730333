using FEDM.Core.Utility;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using driver_config_common.Ports;
using FEDM.Core;
using driver_config_common.src.DriverInterfaces.NFC;
using System.Collections.Immutable;

namespace driver_config_common.src.Ports.USB
{
    /// <summary>
    /// Merges serial ports, at most one NFC reader and DALI USB adapters into one list that is
    /// refreshed only when getPorts is called. It owns the USBWatcher passed in and disposes it.
    /// </summary>
    public class PortWatcher : IPortWatcher, IDisposable
    {
        #region Private fields

        private List<UsbManager.ScanListItem> knownFeigAdapters = new List<UsbManager.ScanListItem>();
        private List<ICompatiblePort> knownPortList = new List<ICompatiblePort>();
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private USBWatcher usbWatcher;
        private ElvotraTagFactory tagFactory;
        
        #endregion

        public PortWatcher(USBWatcher uw, ElvotraTagFactory factory)
        {
            usbWatcher = uw;
            tagFactory = factory;
        }

        /// <summary>
        /// Dispose(false) touches no managed objects, because the watcher and the ports may already
        /// be finalized at this point.
        /// </summary>
        ~PortWatcher()
        {
            usbWatcher = null;
            Dispose(false);
        }

        #region Observer implementation

        /// <summary>
        /// Handlers are attached to the USBWatcher itself. They are raised from its WMI event
        /// handler, and only for USB changes; serial port changes raise nothing.
        /// </summary>
        public event PortsUpdateCallback PortsUpdated
        {
            // Forwards events from USBWatcher
            add => usbWatcher.PortsUpdated += value;
            remove => usbWatcher.PortsUpdated -= value;
        }

        /// <summary>
        /// Get the current list of available ports. Information from usbWatcher is converted so that only known ports are manages.
        /// </summary>
        /// <returns>List of compatible ports</returns>
        public List<ICompatiblePort> getPorts()
        {
            updateSerialPorts();
            updateNFCPorts();
            updateDaliUSBPorts();

            // This is the internal list itself, not a copy, so the caller sees later updates and
            // must not modify it.
            return knownPortList;
        }

        #endregion

        #region Private methods

        ///<summary>
        /// List port names for list of ICompatiblePort port objects.
        /// </summary>
        /// <param name="ports">List of ports.</param>
        /// <returns>Array of port names.</returns>
        private string[] getPortNames(List<ICompatiblePort> ports)
        {
            string[] arr = new string[ports.Count];
            int i = 0;

            foreach (ICompatiblePort port in ports)
            {
                arr[i++] = port.GetName();
            }

            return arr;
        }

        /// <summary>
        /// Scan serial ports and update known port list if serial ports appear/disappear.
        /// </summary>
        private void updateSerialPorts()
        {
            string[] ports = System.IO.Ports.SerialPort.GetPortNames();
            List<ICompatiblePort> knownSerialPorts =
                    knownPortList
                    .OfType<PortSerial>()
                    .Cast<ICompatiblePort>()
                    .ToList();
            string[] knownPorts = getPortNames(knownSerialPorts);

            // These are set differences by name. For known {COM1, COM3} and current {COM3, COM4},
            // removed is {COM1} and added is {COM4}.
            IEnumerable<string> removed = knownPorts.Except(ports);
            IEnumerable<string> added = ports.Except(knownPorts);

            // For port that are not available anymore.
            foreach (string r in removed)
            {
                foreach (ICompatiblePort port in knownSerialPorts)
                {
                    if (port.GetName() == r)
                    {
                        port.Dispose();
                        knownPortList.Remove(port);
                    }
                }
            }

            // New ports become PortSerial
            foreach (string a in added)
            {
                knownPortList.Add(new PortSerial(a));
            }
        }

        /// <summary>
        /// Loads information about online NFC readers and updates the list of compatible ports
        /// </summary>
        private void updateNFCPorts()
        {
            List<UsbManager.ScanListItem> scanResult;
            
            try
            {
                scanResult = UsbManager.Instance.Scan(1);
            }
            catch (FeException ex)
            {
                logger.Error(ex);
                // List of available FEIG devices might have become obsolete, some exception has occurred,
                // remove all known NFC ports.
                SafeRemoveAllNFCPorts();
                knownFeigAdapters.Clear();
                return;
            }

            // Only the first reader found is used. If one reader is already known and any reader
            // is present, nothing changes, even if it is a different device.
            if (knownFeigAdapters.Count == 0 && scanResult.Count >= 1)
            {
                knownPortList.Add(new PortNFC(scanResult[0].deviceID, tagFactory));
                knownFeigAdapters.Add(scanResult[0]);
            }
            else if (knownFeigAdapters.Count == 1 && scanResult.Count == 0)
            {
                SafeRemoveAllNFCPorts();
                knownFeigAdapters.Clear();
            }
        }

        /// <summary>
        /// Disposes and removes all NFC ports. 
        /// </summary>
        private void SafeRemoveAllNFCPorts()
        {
            // Ports are matched by the name "NFC". They are disposed before being taken out of the
            // list.
            knownPortList
                .Where(a => a.GetName() == "NFC")
                .ToList()
                .ForEach(f => f.Dispose());

            knownPortList.RemoveAll(
                a => a.GetName() == "NFC");
        }

        /// <summary>
        /// Updates the list of compatible Dali USB readers.
        /// </summary>
        private void updateDaliUSBPorts()
        {
            List<PortUSBDali> knownPorts = knownPortList
            .OfType<PortUSBDali>()
            .ToList();

            List<CompatibleUSBAdapter> availableDevices = RemoveUSBNFCAdapters(
                usbWatcher.GetUSBAdapters());
            List<PortUSBDali> devicePorts = new List<PortUSBDali>();

            foreach (CompatibleUSBAdapter device in availableDevices)
            {
                devicePorts.Add(new PortUSBDali(device));
            }

            var comparer = new DaliComparer();

            // removedPorts holds known ports whose device path is no longer reported, and addedPorts holds reported
            // devices that are not yet known. Both are compared by device path only.
            List<PortUSBDali> removedPorts = knownPorts
                .Except(devicePorts, comparer)
                .ToList();
            List<PortUSBDali> addedPorts = devicePorts
                .Except(knownPorts, comparer)
                .ToList();

            // Reverse loop to kick out the right ports from array.
            for (int i = knownPortList.Count - 1; i >= 0; i--)
            {
                // Walking backwards keeps RemoveAt from shifting entries that have not been
                // visited yet.
                PortUSBDali port = knownPortList[i] as PortUSBDali;
                if (port != null)
                {
                    foreach (PortUSBDali p in removedPorts)
                    {
                        if (port.GetDevicePath() == p.GetDevicePath())
                        {
                            port.Dispose();
                            knownPortList.RemoveAt(i);
                        }
                    }
                }
            }

            // Only newly reported devices are added. Fresh PortUSBDali objects for devices already
            // known are dropped, so existing ports keep their open state.
            foreach (PortUSBDali p in addedPorts)
            {
                knownPortList.Add(p);
            }

        }

        /// <summary>
        /// Filter USB NFC devices
        /// Note: In the future there could be multiple different kinds of NFC readers.
        /// </summary>
        /// <param name="dev_orig">Unfiltered list of USB adapters</param>
        /// <returns>USB Adapters, which are not NFC Readers</returns>
        private List<CompatibleUSBAdapter> RemoveUSBNFCAdapters(
            List<CompatibleUSBAdapter> dev_orig
            )
        {
            // A null input gives null, not an empty list.
            if (dev_orig == null)
            {
                return null;
            }

            List<CompatibleUSBAdapter> list = new List<CompatibleUSBAdapter>();

            foreach (CompatibleUSBAdapter item in dev_orig)
            {
                // Only Elvotra510 adapters are kept, so both Feig reader types are dropped here.
                // NFC readers are handled by updateNFCPorts instead.
                if (item.Type == USBDevice.Elvotra510)
                {
                    list.Add(item);
                }
            }

            return list;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Two ports are equal when their device paths match, and two nulls count as equal.
        /// </summary>
        private class DaliComparer : IEqualityComparer<PortUSBDali>
        {
            #region IEqualityComparer<PortUSBDali> Members
            public bool Equals(PortUSBDali x, PortUSBDali y)
            {
                if (Object.ReferenceEquals(x, y)) return true;
                if ((object)x == null || (object)y == null) return false;

                return x.GetDevicePath() == y.GetDevicePath();
            }

            public int GetHashCode(PortUSBDali obj)
            {
                return obj.GetDevicePath().GetHashCode();
            }
            #endregion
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
                    // The USBWatcher is disposed here too, so it must not be shared with another
                    // owner.
                    usbWatcher.Dispose();
                    foreach (ICompatiblePort p in knownPortList)
                    {
                        p.Dispose();
                    }
                }
                disposed = true;
            }
        }
        #endregion
    }
}
