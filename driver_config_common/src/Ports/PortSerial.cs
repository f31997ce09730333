using driver_config_common.src.DriverInterfaces.DALI;
using NLog;
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace driver_config_common.Ports
{
    /// <summary>
    /// Serial adapter link. Every frame in either direction is one length byte followed by that
    /// many payload bytes, and each completed exchange is reported to DaliTransactionHappened.
    /// </summary>
    public class PortSerial : PortBase, ICompatibleDaliPort
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        // This matches the receive report size for the composite USB adapter,
        // and is used here to simplify reading/writing because we use the same codepath for serial and USB
        private byte[] m_outputBuffer;

        private readonly string portName;
        private SerialPort m_serialPort;
        private bool disposed;

        public PortSerial(string portName)
        {
            this.portName = portName;
        }

        public override bool Open()
        {
            logger.Trace("Opening serial port " + GetName ());
            if (m_serialPort == null)
            {
                try
                {
                    // Send copies the length byte plus the payload into this buffer, so a payload
                    // longer than 36 bytes overruns it.
                    m_outputBuffer = new byte[37];
                    this.m_serialPort = new SerialPort(portName, 19200);
                    this.m_serialPort.RtsEnable = true;
                    // Send and Recv turn these timeouts into IOException, which Open catches as a
                    // failed handshake.
                    this.m_serialPort.ReadTimeout = 1000;
                    this.m_serialPort.WriteTimeout = 1000;
                    this.m_serialPort.DtrEnable = false;
                }
                catch (Exception e)
                {
                    logger.Error(e);
                    this.Close();
                    return false;
                }
            }

            // If the port is already open, the handshake is skipped and Open reports success.
            if (!this.m_serialPort.IsOpen)
            {
                try
                {
                    this.m_serialPort.Open();
                    // Stale bytes are cleared first so the handshake reply length is not read from
                    // leftover traffic.
                    this.m_serialPort.DiscardInBuffer();
                    this.m_serialPort.DiscardOutBuffer();

                    // This is the command code that asks the adapter to stream
                    // other port activity. Because the COM port can be opened and closed 
                    // as part of device enumeration, the adapter can re-enable streaming 
                    // when enumeration ends and we don't want that. This command is safe
                    // to send even if the adapter isn't touching DALI or ARGS, because
                    // it will send back a zero-length report, which we also use to test 
                    // whether the adapter is present and the port is truly open.
                    // The enable button in the Commissioning Tool will be disabled when ARGS
                    // or DALI is busy, so this command will only be sent when the adapter 
                    // is actually available for us.
                    byte[] commandStreaming = { 0x82, 2, 0x00 };
                    // The exchange only has to finish without a timeout. A zero-length reply makes
                    // Recv return null, and that still counts as success.
                    Send(commandStreaming);

                    // Test for the presence of the adapter because the first test
                    // we try is one that doesn't touch the network lines
                    // driver can disable the port to release it for something else.
                    Recv();
                    // Cleared so that a Dispose after this reopen releases the port again.
                    this.disposed = false;
                }
                catch (IOException)
                {
                    // Only IOException, including the converted timeouts, is handled here. Any
                    // other exception propagates out of Open.
                    logger.Error("Timed out when waiting for serial handshake");
                    this.Close();
                    return false;
                }
            }
            logger.Trace("Succesfully opened serial port " + GetName ());
            return true;
        }

        public override void Close()
        {
            logger.Trace("Closing serial port " + GetName () + " which is " + (m_serialPort != null && m_serialPort.IsOpen ? "open" : "closed"));
            // The SerialPort object is kept, so the next Open reopens it with the same settings
            // and runs the handshake again.
            m_serialPort?.Close();
        }

        public override void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // dispose managed state (IntPtr.)
                    if (m_serialPort != null)
                    {
                        m_serialPort.Dispose();
                        m_serialPort = null;
                    }
                }
                this.disposed = true;
            }
        }

        public event DaliActivityCallback DaliTransactionHappened;

        /// <summary>
        /// Example: {0x82, 0x02, 0x00} goes out as 03 82 02 00, four bytes in all.
        /// </summary>
        public void Send(byte[] bytes)
        {
// This differs from the USB approach in that we're sending this with Length-Value style
// byte counting rather than a zero-padded report.
            m_outputBuffer [0] = (byte)bytes.Length;
            int index = 1;
            foreach (byte data_byte in bytes)
            {
                m_outputBuffer[index] = data_byte;
                index++;
            }
            try
            {
                m_serialPort.Write(m_outputBuffer, 0, bytes.Length + 1);
            }
            catch (TimeoutException ) {
                throw new System.IO.IOException("Serial write timed out");
            }
            // Listeners are told only after the write succeeded, and they receive the caller's
            // array.
            DaliTransactionHappened?.Invoke(new DaliActivityCallbackArgs { data = bytes, direction = DaliActivityCallbackArgs.Direction.Transmit });
        }
        /// <summary>
        /// Reads one length byte and then that many bytes, each under the port's read timeout. A
        /// zero length returns null and raises no event.
        /// </summary>
        public byte[] Recv()
        {
            byte expected_length = 0;
            try {
                expected_length = (byte)m_serialPort.ReadByte();
            }
            catch (TimeoutException ) {
                throw new System.IO.IOException("Serial read timed out");
            }
            if (expected_length > 0)
            {
                byte[] retbytes = new byte[expected_length];
                try
                {
                    for (int i = 0; i < expected_length; i++)
                    {
                        retbytes[i] = (byte)m_serialPort.ReadByte();
                    }
                }
                catch (TimeoutException )
                {
                    throw new System.IO.IOException("Serial read timed out");
                }
                DaliTransactionHappened?.Invoke(new DaliActivityCallbackArgs { data = retbytes, direction = DaliActivityCallbackArgs.Direction.Receive });
                return retbytes;
            }

            return null;
        }

        /// <summary>
        /// Ends only when the full frame has arrived or the token is cancelled.
        /// </summary>
        public async Task<byte[]> RecvAsync(CancellationToken token)
        {
            byte[] length_buf = new byte[1];
            await m_serialPort.BaseStream.ReadAsync(length_buf, 0, 1, token);
            var expected_length = length_buf[0];

            if (expected_length > 0)
            {
                byte[] retbytes = new byte[expected_length];
                int total_read = 0;
                while (total_read < expected_length)
                {
                    // Request the rest of the bytes
                    var to_request = (int)expected_length - total_read;
                    var nrec = await m_serialPort.BaseStream.ReadAsync(retbytes, total_read, to_request, token);
                    if (nrec>0)
                    {
                      total_read += nrec;
                    }
                }
                logger.Info("Got complete message: " + BitConverter.ToString(retbytes));
                if (total_read != expected_length) {
                  logger.Error(string.Format("Didn't read all expected bytes ({0}), only got {1}.", expected_length, total_read));
                }
                // BeginInvoke runs the listeners asynchronously, so this method returns without
                // waiting for them.
                DaliTransactionHappened?.BeginInvoke(new DaliActivityCallbackArgs { data = retbytes, direction = DaliActivityCallbackArgs.Direction.Receive }, null, null);
                return retbytes;
            }

            return null;
        }

        public override bool IsOpen()
        {
            // False before the first Open and after Dispose, which drops the port object.
            return m_serialPort != null && m_serialPort.IsOpen;
        }
        public override string GetName()
        {
            return this.portName;
        }
        public override bool GetDevicePresent()
        {
                // Always true here. Actual presence is checked by the handshake in Open.
                return true;
        }
    }
}
