using driver_config_common.Ports;
using System;
using System.Collections.Generic;

namespace driver_config_common.src.Ports.USB
{
    public delegate void PortsUpdateCallback();

    /// <summary>
    /// Adapter kinds recognised on the USB bus.
    /// </summary>
    public enum USBDevice
    {
        Elvotra510,
        FeigMR101,
        FeigMR102,
        FeigCPR30
    }

    /// <summary>
    /// Keeps the list of connected adapters; PortsUpdated tells that it may have changed.
    /// </summary>
    public interface IPortWatcher : IDisposable
    {
        event PortsUpdateCallback PortsUpdated;
        List<ICompatiblePort> getPorts();
    }
}
