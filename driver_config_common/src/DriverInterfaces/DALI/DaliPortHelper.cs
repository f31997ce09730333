/*
 * Turns DALI commands and queries into three-byte frames for an ICompatibleDaliPort. Each frame
 * holds a talk control byte, an address byte and a data byte. Every frame goes through SendRetry,
 * which pairs one Send with one Recv and retries up to DALI_RETRIES times. The first reply byte is
 * read as an error code and the last as the answer. SendCommand and SendQuery turn the two known
 * error codes into NoResponseException and MultipleResponseException. SendQueryNoExcept returns
 * them as a DaliErrorCode instead.
 */
using System;
using System.IO.Ports;
using NLog;
using driver_config_common.src.Driver;
using driver_config_common.Ports;
using System.Collections.Immutable;

namespace driver_config_common.src.DriverInterfaces.DALI
{
    public class DaliPortHelper : IDaliPortHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The greatest number of Send/Recv rounds per frame in SendRetry.
        /// </summary>
        private const int DALI_RETRIES = 10;
        private readonly ICompatibleDaliPort port;

        public class NoResponseException : Exception
        {
            public NoResponseException(string message) : base(message)
            {
            }
        }

        public class MultipleResponseException : Exception
        {
            public MultipleResponseException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// The two error outcomes of a query, plus None for every other error byte.
        /// </summary>
        public enum DaliErrorCode
        {
            None = 0,
            NoResponse,
            MultipleResponse
        }

        public DaliPortHelper(ICompatibleDaliPort port_)
        {
            port = port_;
        }

        public void SetDTR0(byte value)
        {
            logger.Trace($"SetDTR0 to {value}");
            SendCommand(Constants.Addressing_Commands.SET_CONTENT_DTR0, value);
        }

        public void SetDTR1(byte value)
        {
            logger.Trace($"SetDTR1 to {value}");
            SendCommand(Constants.Addressing_Commands.SET_CONTENT_DTR1, value);
        }

        public void SetDTR2(byte value)
        {
            logger.Trace($"SetDTR2 to {value}");
            SendCommand(Constants.Addressing_Commands.SET_CONTENT_DTR2, value);
        }

        /// <summary>
        /// Low byte goes to DTR0 and high byte to DTR1; for example, 0x1234 sets DTR0 to 0x34 and
        /// DTR1 to 0x12.
        /// </summary>
        public void SetDTR16(ushort value)
        {
            logger.Trace($"SetDTR16 to {value}");
            SetDTR0((byte)(value & 0xFF));
            SetDTR1((byte)(value >> 8));
        }

        /// <summary>
        /// Sends a command frame and throws if the first reply byte is one of the two known error
        /// codes. If no reply arrived in any try, errorCode stays 0 and nothing is thrown.
        /// </summary>
        public void SendCommand(byte devAddrOrOther, byte command, bool twice = false, byte bits = 16)
        {
            logger.Trace($"SendCommand -- devAddrOrOther: {devAddrOrOther}, command: {command}, twice: {twice}");
            byte address = GetAddressByte(devAddrOrOther, false);

            // Any bits value other than 17 picks the same byte as the default 16.
            byte talkControl = (byte)((bits == 17) ? 0x59 : 0x51);

            // twice sets bit 7 of the talk control byte; this is the only way the frame marks a
            // repeated send.
            if (twice)
                talkControl |= 0x80;

            byte[] bytes = { talkControl, address, command };
            byte errorCode = 0;

            SendRetry(DALI_RETRIES, bytes, ref errorCode);

            if (errorCode == 0x6c)
            {
                throw new MultipleResponseException("Error: Multiple response 1");
            }
            else if (errorCode == 0x6b)
            {
                throw new NoResponseException("Error: No response");
            }
        }

        /// <summary>
        /// Same frame as SendQueryNoExcept, but the two error codes become exceptions, so a
        /// returned byte always comes with DaliErrorCode.None.
        /// </summary>
        public byte SendQuery(byte devAddrOrOther, byte command, byte bits = 16)
        {
            (byte res, DaliErrorCode code) = SendQueryNoExcept(devAddrOrOther, command, bits);

            if (code == DaliErrorCode.MultipleResponse)
            {
                logger.Trace("SendQuery: Multiple responses");
                throw new MultipleResponseException("Error: Multiple response 2");
            }
            else if (code == DaliErrorCode.NoResponse)
            {
                logger.Trace("SendQuery: No response");
                throw new NoResponseException("Error: No response");
            }
            return res;
        }

        /// <summary>
        /// Uses its own talk control bytes for queries and returns the answer byte with the error
        /// decoded. Any error byte other than 0x6b and 0x6c leaves code None, including the 0 left
        /// when no reply came back.
        /// </summary>
        public (byte, DaliErrorCode) SendQueryNoExcept(byte devAddrOrOther, byte command, byte bits = 16)
        {
            logger.Trace($"SendQueryNoExcept -- devAddrOrOther: {devAddrOrOther}, command: {command}, bits: {bits}");
            byte address = GetAddressByte(devAddrOrOther, false);

            byte talkControl = (byte)((bits == 17) ? 0x5D : 0x55);
            byte errorCode = 0;

            byte[] bytes = { talkControl, address, command };
            byte result = SendRetry(DALI_RETRIES, bytes, ref errorCode);
            DaliErrorCode code = DaliErrorCode.None;
            if (errorCode == 0x6b)
            {
                code = DaliErrorCode.NoResponse;
            }
            else if (errorCode == 0x6c)
            {
                code = DaliErrorCode.MultipleResponse;
            }
            else
            {
                logger.Info($"Got undefined error code {errorCode} from DALI driver");
            }
            return (result, code);
        }

        public void SendExtendedCommand(byte deviceAddressOrOther, byte deviceType, byte command, bool twice = false)
        {
            // The device type is enabled first so that it comes immediately before the command.
            // The enable frame can itself throw.
            SendCommand(Constants.Addressing_Commands.ENABLE_DEVICE_TYPE, deviceType);
            SendCommand(deviceAddressOrOther, command, twice);
        }

        public byte SendExtendedQuery(byte deviceAddressOrOther, byte deviceType, byte command)
        {
            SendCommand(Constants.Addressing_Commands.ENABLE_DEVICE_TYPE, deviceType);
            return SendQuery(deviceAddressOrOther, command);
        }

        /// <summary>
        /// Each try sends the frame and reads once. A null reply leads to another try. A non-null
        /// reply records its first byte in errorCode and stops unless that byte is 0x74. The last
        /// reply's final byte is returned. A reply shorter than two bytes, or none at all, returns
        /// 0, so 0 cannot be told apart from no answer.
        /// </summary>
        private byte SendRetry(int count, byte[] bytes, ref byte errorCode)
        {
            logger.Trace($"SendRetry - Input  -- number of tries: {count}, bytes: {BitConverter.ToString(bytes)}");
            if (port != null)
            {
                byte[] res = null;
                for (int i = 0; i < count; i++)
                {
                    port.Send(bytes);
                    res = port.Recv();

                    if (res != null)
                    {
                        logger.Trace($"SendRetry - Output -- response: " + BitConverter.ToString(res));
                        errorCode = res[0];

                        if (errorCode != 0x74)
                        {
                            break;
                        }
                    }
                }
                // res holds only the last try, so an earlier reply is lost if a later try returned
                // null.
                if (res != null && res.Length > 1)
                {
                    return res[res.Length - 1];
                }
                else
                {
                    return 0;
                }

            }
            else
            {
                // With no port, every send path throws InvalidOperationException.
                throw new InvalidOperationException("DaliPort port is null");
            }
        }

        /// <summary>
        /// Normal frames set bit 0 of the address byte and direct control frames clear it. Device
        /// bytes from ShortAddressToDeviceAddress are already odd, so setting bit 0 does not change
        /// them; for example, 5 stays 5, while direct control turns it into 4.
        /// </summary>
        private byte GetAddressByte(byte address, bool directControl)
        {
            if (directControl)
            {
                return (byte)(address & ~0x01);
            }
            return (byte)(address | 0x01);
        }

        /// <summary>
        /// The error byte is never checked here, so failures raise no exception.
        /// </summary>
        public void DirectControl(byte deviceAddress, byte level)
        {
            byte talkControl = 0x51;
            byte addressByte = GetAddressByte(deviceAddress, true);

            byte errorCode = 0;
            byte[] bytes = { talkControl, addressByte, level };
            SendRetry(DALI_RETRIES, bytes, ref errorCode);
        }

        /// <summary>
        /// Takes a short address and returns the device byte that was sent, which
        /// AssignAllShortAddresses adds to its in-use list.
        /// </summary>
        public byte ProgramShortAddress(byte deviceShortAddress)
        {
            byte deviceAddress = DaliNetwork.ShortAddressToDeviceAddress(deviceShortAddress);
            SendCommand(Constants.Addressing_Commands.SET_SHORT_ADDRESS, deviceAddress);
            return deviceAddress;
        }

        /// <summary>
        /// Reads one pending reply and only logs it. Nothing is returned.
        /// </summary>
        public void ReceiveResponse()
        {
            byte[] bytes = port.Recv();
            if (bytes != null)
                logger.Trace($"ReceiveResponse - response: " + BitConverter.ToString(bytes));
        }
    }
}
