/*
 * Common port contract: opening, closing, presence checks, names and the last error, reported as a
 * PortError value.
 */
using System;

namespace driver_config_common.Ports
{
    /// <summary>
    /// no_error is last, so it has numeric value 2 rather than 0.
    /// </summary>
    public enum PortError { no_nfc_device, nfc_adapter_error, no_error }


    public interface ICompatiblePort : IDisposable
    {
        bool Open();
        void Close();
        bool GetDevicePresent();
        String GetName();
        string PortName { get; }
        bool IsOpen();
        PortError GetLastError();
    }
}
