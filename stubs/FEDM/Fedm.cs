// Stand-in for the NFC reader SDK (namespaces FEDM.Core, FEDM.Core.TagHandler,
// FEDM.Core.Utility and OBID), which no package registry serves. A reader is a device, so this
// stand-in behaves as a machine with no reader attached: a USB scan finds none, connecting fails
// with error -1112 and no tag is ever reported. Only the members the program calls are here.
using System;
using System.Collections.Generic;

namespace OBID
{
    public class FedmException : Exception
    {
        public FedmException(int errorcode) : base("FEDM error " + errorcode) { Errorcode = errorcode; }
        public int Errorcode { get; }
    }

    public class FePortDriverException : Exception
    {
        public FePortDriverException(int errorCode) : base("Port driver error " + errorCode) { ErrorCode = errorCode; }
        public int ErrorCode { get; }
    }

    public class FeReaderDriverException : Exception
    {
        public FeReaderDriverException(int errorcode) : base("Reader driver error " + errorcode) { Errorcode = errorcode; }
        public int Errorcode { get; }
    }

    /// <summary>The reader connection; no reader is ever found.</summary>
    public class FedmIscReader
    {
        public const int NoDeviceFound = -1112;

        public bool Connected { get; private set; }
        private int lastError;

        /// <summary>
        /// The deviceID argument is ignored, and the call always throws, unlike the SDK, where
        /// ConnectUSB opens the USB reader with that ID. Connected therefore never becomes true.
        /// </summary>
        public void ConnectUSB(int deviceID)
        {
            lastError = NoDeviceFound;
            throw new FePortDriverException(NoDeviceFound);
        }

        public void DisConnect() { Connected = false; }
        /// <summary>
        /// This stub has an empty body, unlike the SDK, where SetTableSize sizes the reader's
        /// internal data tables, such as the table that holds inventoried tags.
        /// </summary>
        public void SetTableSize(int table, int size) { }
        public int GetLastError() { return lastError; }
        /// <summary>
        /// This stub always returns 0 instead of the status byte of the reader's last answer.
        /// </summary>
        public int GetLastStatus() { return 0; }
        public string GetErrorText(int error) { return FEDM.Core.ErrorCode.GetErrorText(error); }
        public string GetStatusText(byte status) { return "Status " + status; }
    }
}

namespace FEDM.Core
{
    using FEDM.Core.TagHandler;
    using OBID;

    public class FeException : Exception
    {
        public FeException(int errorCode) : base(FEDM.Core.ErrorCode.GetErrorText(errorCode)) { this.ErrorCode = errorCode; }
        public int ErrorCode { get; }
        public int StatusCode { get; }
        public string StatusText => Message;
    }

    public static class ErrorCode
    {
        public static string GetErrorText(int error)
        {
            return error == FedmIscReader.NoDeviceFound ? "No device found" : "Error " + error;
        }
    }

    public class ReaderConfig
    {
        public int ReadCompleteConfiguration(bool eeprom) { return FedmIscReader.NoDeviceFound; }
        public int ApplyConfiguration(bool eeprom) { return FedmIscReader.NoDeviceFound; }
        public int SetConfigPara(string parameter, byte value, bool eeprom) { return FedmIscReader.NoDeviceFound; }
    }

    public class TagInterface
    {
        /// <summary>No reader, so no inventory: null, as after a failed reader call.</summary>
        public Dictionary<string, TH_Base> Inventory(bool all, byte mode, byte antennas) { return null; }
    }

    public class ReaderModule : IDisposable
    {
        private readonly FedmIscReader reader = new FedmIscReader();

        public ReaderConfig ICfg { get; } = new ReaderConfig();
        public TagInterface ITag { get; } = new TagInterface();

        public FedmIscReader GetReaderImpl() { return reader; }
        public int RfOn(byte antenna, bool hold) { return FedmIscReader.NoDeviceFound; }
        public int RfOff() { return FedmIscReader.NoDeviceFound; }
        public string GetStatusText(int status) { return ErrorCode.GetErrorText(status); }
        public void Dispose() { }
    }
}

namespace FEDM.Core.Utility
{
    public class UsbManager
    {
        public static UsbManager Instance { get; } = new UsbManager();

        public class ScanListItem
        {
            public uint deviceID;
        }

        /// <summary>No reader is attached, so the scan always comes back empty.</summary>
        public List<ScanListItem> Scan(int mode) { return new List<ScanListItem>(); }
    }
}

namespace FEDM.Core.TagHandler
{
    public abstract class TH_Base
    {
    }

    /// <summary>Tag handlers are only made by an inventory, which this stand-in never returns.</summary>
    public class TH_ISO15693 : TH_Base
    {
        protected TH_ISO15693() { }

        public string GetIDD() { throw new InvalidOperationException("No reader attached"); }
        public int ResetToReady() { return OBID.FedmIscReader.NoDeviceFound; }
        public byte GetLastISOErrorCode() { return 0; }

        public uint ReadMultipleBlocks(uint firstBlock, uint count, out uint blockSize, out byte[] data)
        {
            blockSize = 0;
            data = null;
            return unchecked((uint)OBID.FedmIscReader.NoDeviceFound);
        }

        public uint WriteMultipleBlocks(uint firstBlock, uint count, uint blockSize, byte[] data)
        {
            return unchecked((uint)OBID.FedmIscReader.NoDeviceFound);
        }

        public int GetMultipleBlockSecurityStatus(uint firstBlock, uint count, out byte[] status)
        {
            status = null;
            return OBID.FedmIscReader.NoDeviceFound;
        }
    }

    public class TH_ISO15693_STM : TH_ISO15693
    {
        protected TH_ISO15693_STM() { }

        public int PresentPassword(byte passwordNumber, uint password) { return OBID.FedmIscReader.NoDeviceFound; }
    }

    public class TH_ISO15693_STM_M24LR64R : TH_ISO15693_STM
    {
        protected TH_ISO15693_STM_M24LR64R() { }
    }
}
