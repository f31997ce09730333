/*
 * Port watcher that reports a single file-based NFC port in a "DCT-tags" folder under the user's
 * local application data. Tag bootstrapping for that port is built from the injected loader
 * factory. It never raises PortsUpdated, and Dispose does nothing.
 */
using driver_config_common.Ports;
using driver_config_common.src.DriverInterfaces.NFC.Bootstrappers;
using System;
using System.Collections.Generic;
using System.IO;

namespace driver_config_common.src.Ports.USB
{
    public class PortWatcherNFCFileDouble : IPortWatcher
    {
        public event PortsUpdateCallback PortsUpdated;

        public void Dispose()
        {
        }

        public List<ICompatiblePort> getPorts()
        {
            var comms_folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DCT-tags");
            // Each call builds a new port object rather than returning a shared one.
            return new List<ICompatiblePort> { new NFCPortFileDouble(comms_folder, new STBootstrapperFactory(factory))};
        }

        private readonly IBootstrapParameterLoaderFactory factory;

        public PortWatcherNFCFileDouble(IBootstrapParameterLoaderFactory factory)
        {
            this.factory = factory;
        }
    }
}
