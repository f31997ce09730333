/*
 * Exposes three Win32 entry points: the HID interface class GUID used to enumerate devices,
 * CreateFile to open a device path as a SafeFileHandle, and HidD_SetOutputReport to send one
 * output report over that handle.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace driver_config_common.src.Ports.USB
{
    /// <summary>
    /// Windows HID and file calls used to find and talk to USB adapters.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("hid.dll")]
        internal static extern void HidD_GetHidGuid(ref Guid hidGuid);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// A failed call leaves its error code for Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_SetOutputReport(SafeFileHandle hidDeviceObject, byte[] lpReportBuffer, int reportBufferLength);
    }
}
