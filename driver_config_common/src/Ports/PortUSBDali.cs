/*
 * Drives a DALI adapter through a USB HID device. Connect opens the device path with CreateFile
 * and wraps the handle in a FileStream. Send packs a payload into a fixed 37-byte output report
 * and pushes it with HidD_SetOutputReport. Recv reads a 37-byte input report on a worker task with
 * a two-second wait, then unpacks the length-prefixed payload. Open must succeed before Send or
 * Recv, since both use the handle and stream that Connect sets; Close and Dispose release the
 * stream before the handle.
 */
using driver_config_common.src.DriverInterfaces.DALI;
using driver_config_common.src.Ports.USB;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.IO;
using System.Threading.Tasks;

namespace driver_config_common.Ports
{
    public class PortUSBDali : PortBase, ICompatibleDaliPort
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private byte[] m_inputReportBuffer;
        private byte[] m_outputReportBuffer;

        private string m_devicePath;
        private SafeFileHandle m_deviceHandle;
        private FileStream m_deviceStream;
        // A read that timed out is still waiting for a report; the next Recv takes it over.
        private Task m_pendingRead;
        /// <summary>
        /// Cleared by Open, so a port that was disposed and then reopened can be disposed again.
        /// </summary>
        bool disposed;

        // This detaches us from the compcfg-side code
        public event DaliActivityCallback DaliTransactionHappened;

        // Constructor
        public PortUSBDali(string devicePath)
        {
            // "Safety" initialization:
            this.m_deviceHandle = null;
            this.m_deviceStream = null;
            this.m_devicePath = devicePath;
            // Send copies the payload from index 2, so a payload over 35 bytes throws
            // IndexOutOfRangeException before anything is sent.
            this.m_inputReportBuffer = new byte[37]; // This is derived from the descriptor for the USB device
            this.m_outputReportBuffer = new byte[37]; // This is derived from the descriptor for the USB device
        }
        /// <summary>
        /// Same setup as the path constructor, taking the path from the adapter.
        /// </summary>
        public PortUSBDali(CompatibleUSBAdapter adapter)
        {
            // "Safety" initialization:
            this.m_deviceHandle = null;
            this.m_deviceStream = null;
            this.m_devicePath = adapter.Path;
            this.m_inputReportBuffer = new byte[37];  // This is derived from the descriptor for the USB device
            this.m_outputReportBuffer = new byte[37]; // This is derived from the descriptor for the USB device
        }

        public override bool Open()
        {
            logger.Debug("Requested to open port");
            bool success = this.Connect();
            if (success)
            {
                this.disposed = false;
            }
            return success;
        }

        public override void Close()
        {
            this.CloseResources();
        }

        public override string GetName()
        {
            // A fixed name for every instance, whatever the device path.
            return "USB";
        }

        private bool Connect()
        {
            // Initialize the safe file handle/pointer into the API and get a file-stream (abstraction of handle)
            // ready for reading and writing
            // Get the file path - error check.
            if (this.m_devicePath == null)
            {
                logger.Error("Error: device path is null");
                return false;
            }
            logger.Debug("Opening filestream");
            try
            {
                // Open device for Read/Write:
                this.m_deviceHandle = NativeMethods.CreateFile(
                    this.m_devicePath,
                    0xC0000000u, // GENERIC_READ | GENERIC_WRITE
                    3, // FILE_SHARE_READ | FILE_SHARE_WRITE
                    IntPtr.Zero,
                    3, // OPEN_EXISTING
                    0,
                    IntPtr.Zero);
                // The stream is opened synchronous with a buffer the size of one report, which is
                // why Recv moves its blocking Read onto Task.Run.
                this.m_deviceStream = new FileStream(this.m_deviceHandle, FileAccess.ReadWrite, this.m_inputReportBuffer.Length, false);

                return true;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return false;
            }
        }

        private void CloseResources()
        {
            logger.Debug("Closing file stream and device handle");
            if (this.m_deviceStream != null)
            {
                this.m_deviceStream.Close();
                this.m_deviceStream = null;
            }

            if (this.m_deviceHandle != null)
            {
                this.m_deviceHandle.Close();
                this.m_deviceHandle = null;
            }
        }

        public void Send(byte[] bytes)
        {
            // Layout is report ID, length, then data; for {0x10, 0x20} the report starts 0, 2,
            // 0x10, 0x20. All 37 bytes are always sent, so bytes after the payload keep whatever
            // earlier sends left there.
            this.m_outputReportBuffer[0] = 0; // Set the report ID (for composite devices)
            this.m_outputReportBuffer[1] = (byte)bytes.Length;
            int index = 2;
            foreach (byte data_byte in bytes)
            {
                this.m_outputReportBuffer[index++] = data_byte;
            }
            try
            {
                NativeMethods.HidD_SetOutputReport(this.m_deviceHandle, this.m_outputReportBuffer, this.m_outputReportBuffer.Length);

            }
            catch (ArgumentNullException e) {
                logger.Error(e);
                throw new IOException ("Device handle is closed, or other null error");
            }
            catch (Exception e)
            {
                logger.Error("Error sending USB output report");
                logger.Error(e);
                throw new IOException ("USB HID output report failed to send");
            }

            // Only reached when the report was handed over without an exception.
            DaliTransactionHappened?.Invoke(new DaliActivityCallbackArgs { data = bytes, direction = DaliActivityCallbackArgs.Direction.Transmit }); 
        }

        public byte[] Recv()
        {
            int retcode = 0;
            bool success;
            try
            {
                // A read left by an earlier timeout still owns m_inputReportBuffer, so it is
                // awaited again instead of starting a second Read on the same stream.
                var task = m_pendingRead ?? Task.Run(() => retcode = m_deviceStream.Read(m_inputReportBuffer, 0, 37));
                m_pendingRead = null;
                var timeout = TimeSpan.FromMilliseconds(2000);
                // Wait returns false after 2000 ms and the task is kept for the next call; if the
                // task faulted, Wait throws AggregateException and the task has already been
                // dropped at the line above.
                success = task.Wait(timeout);
                m_pendingRead = success ? null : task;
            }
            catch (AggregateException e) {
                logger.Error(e.InnerExceptions);
                throw new IOException ("USB HID read failed");
            }
            if (!success)
            {
                throw new IOException("USB HID receive timed out");
            }
            else
            {
                // Byte 0 is the report ID and byte 1 the payload length; a report starting 0, 3,
                // a, b, c yields {a, b, c}.
                var expected_length = m_inputReportBuffer[1];
                if (expected_length == 0)
                {
                    // Listeners still see a receive, with null data, for a zero-length report.
                    DaliTransactionHappened?.Invoke(new DaliActivityCallbackArgs { data = null, direction = DaliActivityCallbackArgs.Direction.Receive }); 
                    return null; // This will error downstream
                } else
                {
                    var result = new byte[expected_length];
                    for (int i=0; i<expected_length; i++)
                    {
                        result[i] = this.m_inputReportBuffer[2 + i];
                    }
                    DaliTransactionHappened?.Invoke(new DaliActivityCallbackArgs { data = result, direction = DaliActivityCallbackArgs.Direction.Receive }); 
                    return result;
                }
            }
        }

        public override bool GetDevicePresent()
        {
            // Presence is never probed; it always reports true.
            return true;
        }

        public override bool IsOpen()
        {
            // Only checks that Connect left a stream; it does not query the device.
            return this.m_deviceStream != null; // True if there is a stream
        }

        public string GetDevicePath()
        {
            return this.m_devicePath;
        }

        public override void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Releases the same resources as CloseResources and also clears the path, so after Dispose
        /// a later Open fails in Connect on the null-path check.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Dispose of managed state (IntPtr.)
                    if (this.m_deviceStream != null)
                    {
                        this.m_deviceStream.Close();
                        this.m_deviceStream = null;
                    }

                    if (this.m_deviceHandle != null)
                    {
                        this.m_deviceHandle.Close();
                        this.m_deviceHandle = null;
                    }
                    this.m_devicePath = null;
                }
                this.disposed = true;
            }
        }
    }
}
