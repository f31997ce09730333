/*
 * Presents a USB NFC reader, driven through a ReaderModule, as a port. Open and GetElvotraTags
 * both go through ConnectToFeig, which connects and configures the reader only when it is not
 * already connected. Inventory results are filtered to ISO 15693 tag handlers and passed, with the
 * reader, to a factory that builds tag objects. Inventory errors other than a timeout drop the
 * connection, so the next call reconnects from scratch. Close only disconnects, while Dispose
 * releases the reader module itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using driver_config_common.src.DriverInterfaces.NFC;
using FEDM.Core;
using NLog;
using OBID;

namespace driver_config_common.Ports
{
    public class PortNFC : PortBase, IPortNFC
    {
        /// <summary>
        /// One logger shared by all instances, since it is static.
        /// </summary>
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Owns the reader connection for the lifetime of this port. It is created once and
        /// released only by Dispose(true).
        /// </summary>
        private ReaderModule rm = new ReaderModule();

        /// <summary>
        /// USB device number, cast to Int32 when passed to ConnectUSB.
        /// </summary>
        UInt32 DeviceID;

        ElvotraTagFactory factory;

        public PortNFC(uint deviceID, ElvotraTagFactory elvotraTagFactory)
        {
            this.DeviceID=deviceID;
            this.factory = elvotraTagFactory;
        }

        ~PortNFC()
        {
            Dispose(false);
        }

        public override string GetName() { return "NFC"; }

        /// <summary>
        /// Reports the reader's own Connected flag, which is also logged at Debug level.
        /// </summary>
        public override bool IsOpen() {

            logger.Debug("Checking NFC reader connected state: " + rm.GetReaderImpl().Connected);
            return rm.GetReaderImpl().Connected; }
        /// <summary>
        /// Runs an inventory on the current connection. ReadDeviceInventory returns null for both
        /// failure and "no ISO 15693 tags", so either case gives false.
        /// </summary>
        public override bool GetDevicePresent() {
            var tags = ReadDeviceInventory();
            if (tags != null && tags.Count > 0) { return true; }
            return false;
        }
        /// <summary>
        /// A nonzero result is logged with the library's error text, and exceptions are logged and
        /// swallowed, so the caller gets no failure signal.
        /// </summary>
        public void SetRF(bool on)
        {
            try
            {
                int result;
                if (on) { result = rm.RfOn(1, true); } else { result = rm.RfOff(); }
                if (result != 0) { logger.Error($"Error from NFC reader: {ErrorCode.GetErrorText(result)}"); }
            }
            catch (Exception exception)
            {
                logger.Error($"Error in setting RF on or off: {exception.ToString()}");
            }
        }


        /// <summary>
        /// Guards Dispose so the reader module is released at most once.
        /// </summary>
        bool disposed = false;
        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The finalizer passes false, so rm is disposed only on an explicit Dispose call and not
        /// from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) { return; }
            if (disposing) { this.rm.Dispose(); }
            disposed = true;
        }

        /// <summary>
        /// Returns true when e is one of the four library exception types and has been logged with
        /// its codes. It returns false for anything else, so the caller can decide to rethrow.
        /// </summary>
        public static bool LogFeigExceptions(Exception e)
        {
            if (e is OBID.FedmException e1)
            {
                logger.Error(e);
                logger.Error("ErrorCode: " + e1.Errorcode);
                return true;
            }
            else if (e is FeException e2)
            {
                logger.Error(e);
                logger.Error("ErrorCode: " + e2.ErrorCode + " StatusCode: " + e2.StatusCode + " StatusText: " + e2.StatusText);
                return true;
            }
            else if (e is FePortDriverException e3)
            {
                logger.Error(e);
                logger.Error("ErrorCode: " + e3.ErrorCode);
                return true;
            }
            else if (e is FeReaderDriverException e4)
            {
                logger.Error(e);
                logger.Error("ErrorCode: " + e4.Errorcode);
                return true;
            }

            return false;
        }

        public override bool Open() 
        {
            logger.Debug("Open NFC port requested");
            return ConnectToFeig();
        }

        public bool ConnectToFeig()
        {
            // When already connected, the method skips reconfiguration and simply reports
            // Connected.
            if (rm.GetReaderImpl().Connected == false)
            {
                logger.Debug("NFC reader not connected, connecting..");
                try
                {
                    rm.GetReaderImpl().ConnectUSB((Int32)DeviceID);
                }
                catch (FePortDriverException err)
                {
                    // The code treats this error code as "no device" and records it without
                    // logging. Any other port-driver error is logged and recorded as an adapter
                    // error.
                    if (err.ErrorCode == -1112) {
                        lastError = PortError.no_nfc_device;
                    } else {
                        logger.Error(err);
                        lastError = PortError.nfc_adapter_error;
                    }
                    return false;
                }
                catch (Exception e)
                {
                    // Exceptions that LogFeigExceptions does not recognise are rethrown with their
                    // original stack.
                    if(LogFeigExceptions(e) == false) {
                        throw;
                    }
                    return false;
                }

                try
                {
                    // Table sizing and configuration run after every fresh connect. If either
                    // throws, the reader is disconnected so the next call starts over instead of
                    // using a half-configured reader.
                    rm.GetReaderImpl().SetTableSize(2, 20);

                    FeigReaderConfigurer configurer = new FeigReaderConfigurer(rm);
                    configurer.ConfigureReader();
                    
                }
                catch (FEDM.Core.FeException e)
                {
                    LogFeigExceptions(e);
                    CloseConnectionToReader();
                    return false;
                }
                logger.Debug("NFC reader connected succesfully");

            }

            return rm.GetReaderImpl().Connected;
        }

        private void CloseConnectionToReader()
        {
            if (rm.GetReaderImpl().Connected == true) { rm.GetReaderImpl().DisConnect(); }
        }
        /// <summary>
        /// Returns a non-empty list of ISO 15693 handlers, or null on any failure or when none are
        /// found.
        /// </summary>
        private List<FEDM.Core.TagHandler.TH_ISO15693> ReadDeviceInventory()
        {
            Dictionary<string, FEDM.Core.TagHandler.TH_Base> inventory;
            try
            {
                logger.Info($"Checking for NFC tags...");
                inventory = rm.ITag.Inventory(true, 0, 1);
                // A null inventory is explained from the reader state. A negative last error gives
                // error text; otherwise a positive last status gives status text.
                if (inventory == null)
                {
                    int errorCode = rm.GetReaderImpl().GetLastError();
                    if (errorCode < 0)
                    {
                        logger.Error(rm.GetReaderImpl().GetErrorText(errorCode));
                    }
                    else
                    {
                        if (rm.GetReaderImpl().GetLastStatus() > 0)
                        {
                            logger.Error(rm.GetReaderImpl().GetStatusText((byte)rm.GetReaderImpl().GetLastStatus()));
                        }
                    }
                    return null;
                }

                // Other tag types are dropped. For example, an inventory of three tags with one
                // non-ISO 15693 tag yields a list of two.
                var res = inventory.Select(a => a.Value).OfType<FEDM.Core.TagHandler.TH_ISO15693>().ToList();

                if (res.Count == 0)
                {
                    logger.Trace("No ISO15693 compatible tag was found");
                    return null;
                }
                
                logger.Trace($"{res.Count} tags found by reader inventory");

                return res;
            }
            catch(FEDM.Core.FeException err)
            {
                // This code is logged only as a timeout and keeps the connection. Every other
                // FeException disconnects the reader.
                if (err.ErrorCode == -1130)
                {
                    logger.Info("Feig reader timeout occured");
                }
                else
                {
                    logger.Error(err);
                    logger.Error("ErrorCode: " + err.ErrorCode + " StatusCode: " + err.StatusCode + " StatusText: " + err.StatusText);
                    CloseConnectionToReader();
                }
                return null;
            }
        }

        /// <summary>
        /// Never returns null: a failed connect or an empty inventory both yield an empty list.
        /// </summary>
        public List<IElvotraTag> GetElvotraTags()
        {
            // If this port is not already open, try to open it.
            // If we can't, return no tags.
            if (ConnectToFeig() == false) { return new List<IElvotraTag>(); }

            var tags = ReadDeviceInventory();

            if (tags == null) { return new List<IElvotraTag>(); }

            // The factory receives the reader implementation along with the handlers.
            return factory.CreateTags(tags, rm.GetReaderImpl());
        }

        /// <summary>
        /// Disconnects but keeps rm, so a later Open can reconnect on the same module.
        /// </summary>
        public override void Close() {
            if (rm.GetReaderImpl().Connected == true)
            {
                logger.Debug("Disconnecting from NFC reader");
                CloseConnectionToReader();
            }
        }
    }
}
