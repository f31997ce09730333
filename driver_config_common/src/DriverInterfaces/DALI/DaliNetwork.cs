/*
 * Discovers DALI control gear and gives each device its own short address, working through
 * IDaliPortHelper. ListDaliBus polls short addresses 1 to 64, reads identity data from each single
 * responder, and then asks by broadcast whether any device still lacks an address.
 * ReprogramBusAddresses repeats that listing. Each time it finds an unaddressed device or a shared
 * address, it runs AssignShortAddresses, which drives the random-address binary search in
 * AssignAllShortAddresses. Short addresses (1 to 64) and device address bytes (2n-1) are converted
 * back and forth throughout. Found devices and reassignment messages go out through two optional
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using driver_config_common.src.Driver;
using driver_config_common.Ports;
using NLog;

namespace driver_config_common.src.DriverInterfaces.DALI
{
    /// <summary>
    /// Both callbacks may be null. Every call site invokes them with ?., so a null callback just
    /// skips the notification.
    /// </summary>
    public class DaliNetwork : IDaliNetwork
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly IDaliPortHelper port;
        private readonly Action<DaliDeviceFoundArgs> DaliDeviceFound;
        private readonly Action<DaliAddressesReassignArgs> DaliAddressesReassigned;

        public DaliNetwork(IDaliPortHelper portHelper, Action<DaliDeviceFoundArgs> daliDeviceFound, Action<DaliAddressesReassignArgs> daliAddressesReassigned)
        {
            port = portHelper;
            DaliDeviceFound = daliDeviceFound;
            DaliAddressesReassigned = daliAddressesReassigned;
        }

        /// <summary>
        /// Looks up a public static field of Constants by exact name through reflection. An unknown
        /// name returns false with commandByte set to 0.
        /// </summary>
        public static bool GetCommandByName(string fieldName, out byte commandByte)
        {
            var field = typeof(Constants).GetField(fieldName, BindingFlags.Static | BindingFlags.Public);
            if (field == default)
            {
                commandByte = 0;
                return false;
            }
            // The field's value must be a boxed byte. Any other type makes this unboxing cast
            // throw InvalidCastException.
            commandByte = (byte)field.GetValue(null);
            return true;
        }

        /// <summary>
        /// Result of asking one short address whether control gear is there. Multiple means the
        /// replies collided.
        /// </summary>
        private enum PresentStatus
        {
            Present,
            Multiple,
            NotPresent
        }

        /// <summary>
        /// Each pass initialises the target devices, randomises them, and searches the 24-bit
        /// random address space bit by bit for the lowest address that still answers. The one
        /// device found gets the next free short address. Passes repeat until the first compare
        /// gets no YES. devAddress 0xFF addresses every device; any other value addresses only
        /// devices at that device address. The returned list holds the short addresses that were
        /// programmed. validDeviceAddresses is changed in place, since each programmed device
        /// address is added to it. Any unexpected exception returns null and discards that list.
        /// </summary>
        public List<byte> AssignAllShortAddresses(List<byte> validDeviceAddresses, byte devAddress)
        {
            logger.Trace("Starting to assign all short addresses. Known valid device addresses [{}]", String.Join(", ", validDeviceAddresses));

            // This is not reset between passes, so each search resumes from the last address
            // chosen.
            byte nextShortAddress = 1;
            bool isReady = false;
            List<byte> assignedAddresses = new List<byte>();
            while (isReady == false)
            {
                logger.Trace("Sending initialise + randomise with devAddress {}", devAddress);
                // Both commands are sent with twice set, which sets bit 7 of the talk control byte
                // in SendCommand.
                port.SendCommand(Constants.Addressing_Commands.INITIALISE, devAddress, true);
                port.SendCommand(Constants.Addressing_Commands.RANDOMISE, 0, true);

                System.Threading.Thread.Sleep(100);

                // The search starts at the top of the 24-bit range, 0xFFFFFF, so any initialised
                // device can answer this first compare.
                uint address = 0x00FFFFFF;
                SetSearchAddress(address);

                byte response;
                try
                {
                    response = port.SendQuery(Constants.Addressing_Commands.COMPARE, 0);
                    // When a specific address is targeted, one clean YES means only one device is
                    // left there. It is treated as no reply, which ends the loop and leaves that
                    // device at its current address. Collisions still count as YES, so the search
                    // goes on while two or more share the address.
                    if (devAddress != 0xFF && response == Constants.Addressing_Commands.YES_VALUE)
                    {
                        //If there is more than one device on the bus, a single device means that the broadcast initialisation has been done after the device has received an address
                        logger.Trace("Leaving one device with devAddress", devAddress);
                        response = 0x00;
                    }
                }
                catch (DaliPortHelper.MultipleResponseException)
                {
                    // A collision means at least one device answered, so it counts as YES.
                    response = Constants.Addressing_Commands.YES_VALUE;
                }
                catch (DaliPortHelper.NoResponseException)
                {
                    response = Constants.Addressing_Commands.NO_VALUE;
                }
                catch (Exception error)
                {
                    logger.Error(error);
                    return null;
                }

                if (response == Constants.Addressing_Commands.YES_VALUE)
                {
                    // Clears one bit at a time, from bit 23 down to bit 0, and keeps a bit cleared
                    // only if some device still answers. For example, if a compare at 0x7FFFFF
                    // gets a reply, address becomes 0x7FFFFF, and the next try is 0x3FFFFF. If
                    // 0x3FFFFF gets no reply, bit 22 is left set. After 24 steps, address is the
                    // lowest random address on the bus.
                    for (int bit = 23; bit >= 0; bit--)
                    {
                        int bitMask = 1 << bit;
                        // The trial value is sent without changing address. address changes only
                        // after a YES.
                        SetSearchAddress(address & ~(uint)bitMask);

                        try
                        {
                            response = port.SendQuery(Constants.Addressing_Commands.COMPARE, 0);
                        }
                        catch (DaliPortHelper.MultipleResponseException)
                        {
                            response = Constants.Addressing_Commands.YES_VALUE;
                        }
                        catch (DaliPortHelper.NoResponseException)
                        {
                            response = Constants.Addressing_Commands.NO_VALUE;
                        }
                        catch (Exception error)
                        {
                            logger.Error(error);
                            return null;
                        }

                        if (response == Constants.Addressing_Commands.YES_VALUE)
                        {
                            address &= ~(uint)bitMask;
                        }
                    }
                    // The final value is compared once more to make sure exactly one device
                    // answers before it is programmed.
                    SetSearchAddress(address);
                    try
                    {
                        response = port.SendQuery(Constants.Addressing_Commands.COMPARE, 0);
                    }
                    catch (DaliPortHelper.MultipleResponseException)
                    {
                        // A collision here means two devices drew the same random address. Neither
                        // is programmed in this pass, and the next pass randomises again.
                        response = Constants.Addressing_Commands.NO_VALUE;
                    }
                    catch (DaliPortHelper.NoResponseException)
                    {
                        response = Constants.Addressing_Commands.NO_VALUE;
                    }
                    catch (Exception error)
                    {
                        logger.Error(error);
                        return null;
                    }

                    if (response == Constants.Addressing_Commands.YES_VALUE)
                    {
                        // Programming unique address to short address
                        // assign next short address not in use

                        while (validDeviceAddresses.Contains(DaliNetwork.ShortAddressToDeviceAddress(nextShortAddress)))
                            nextShortAddress++;

                        assignedAddresses.Add(nextShortAddress);

                        logger.Trace("Programming short address {} for current selected device", nextShortAddress);
                        byte programmedShortAddress = port.ProgramShortAddress(nextShortAddress);
                        // The device-address form is stored, which is the form the Contains check
                        // above compares against.
                        validDeviceAddresses.Add(programmedShortAddress);
                    }
                }
                else
                {
                    // Only the first compare of a pass ends the loop, when no device answers YES.
                    isReady = true;
                }

                logger.Trace("Assigning short addresses finished");
                // Sent at the end of every pass, including the last one.
                port.SendCommand(0xA1, 0, false);
            }

            return assignedAddresses;
        }

        private void SetSearchAddress(uint address)
        {
            logger.Trace("Setting search address to {}", address);
            port.SendCommand(Constants.Addressing_Commands.SEARCHADDRH, (byte)((address >> 16) & 0xff));
            port.SendCommand(Constants.Addressing_Commands.SEARCHADDRM, (byte)((address >> 8) & 0xff));
            port.SendCommand(Constants.Addressing_Commands.SEARCHADDRL, (byte)(address & 0xff));
        }

        /// <summary>
        /// Maps short address n in 1..64 to device byte 2n-1; for example, 1 gives 1 and 64 gives
        /// 127. 0xFF passes through unchanged, and every other input gives 0.
        /// </summary>
        public static byte ShortAddressToDeviceAddress(byte shortAddress)
        {
            if (shortAddress == 0xFF) return shortAddress;
            if (shortAddress >= 1 && shortAddress <= 64) return (byte)(shortAddress * 2 - 1);
            return 0;
        }

        /// <summary>
        /// Inverse of ShortAddressToDeviceAddress for odd bytes: 127/2+1 = 64 and 1/2+1 = 1. There
        /// is no range check, so any byte other than 0xFF maps to a value, and 0 gives 1.
        /// </summary>
        public static byte DeviceAddressToShortAddress(byte deviceAddress)
        {
            if (deviceAddress == 0xFF) return deviceAddress;
            return (byte)(deviceAddress / 2 + 1);
        }

        /// <summary>
        /// Queries one short address. Collisions give Multiple and silence gives NotPresent. Any
        /// other exception is logged and rethrown.
        /// </summary>
        private PresentStatus GetControlGearAtAddress(byte shortAddress)
        {
            byte response;
            try
            {
                response = port.SendQuery(DaliNetwork.ShortAddressToDeviceAddress(shortAddress), Constants.QUERY_CONTROL_GEAR_PRESENT);
            }
            catch (DaliPortHelper.MultipleResponseException)
            {
                return PresentStatus.Multiple;
            }
            catch (DaliPortHelper.NoResponseException)
            {
                return PresentStatus.NotPresent;
            }
            catch (Exception error)
            {
                logger.Error(error);
                throw;
            }
            // Any reply byte other than YES_VALUE is reported as NotPresent.
            if (response == Constants.Addressing_Commands.YES_VALUE)
            {
                return PresentStatus.Present;
            }
            return PresentStatus.NotPresent;
        }

        /// <summary>
        /// Polls each short address from 1 to 64. Single responders get a DaliEndpoint and have
        /// their identity read. Collided addresses are recorded with a null endpoint. Empty
        /// addresses are skipped.
        /// </summary>
        private List<(DaliBusItem, IDaliEndpoint)> ListAllDevicesWithShortAddresses(IsElvotraExtendedSwVerDelegate isExtended)
        {
            List<(DaliBusItem, IDaliEndpoint)> results = new List<(DaliBusItem, IDaliEndpoint)>();
            // addr stops at 65, so the byte counter never wraps.
            for (byte addr = 1; addr <= 64; addr++)
            {
                PresentStatus controlGear = GetControlGearAtAddress(addr);
                switch (controlGear)
                {
                    case PresentStatus.NotPresent:
                        logger.Trace("No control gear at address {}", addr);
                        break;

                    case PresentStatus.Multiple:
                        {
                            logger.Trace("Multiple control gear at address {}", addr);
                            DaliBusItem busItem = new DaliBusItem { shortAddress = addr, type = DaliBusItemType.Multiple };
                            // For a collided address the callback fires before the item is added
                            // to results; for a single device it fires after.
                            DaliDeviceFound?.Invoke(new DaliDeviceFoundArgs { busItem = busItem});
                            results.Add((busItem, null));
                            break;
                        }

                    case PresentStatus.Present:
                        {
                            logger.Trace("Single control gear found at address {}", addr);

                            DaliBusItem busItem = new DaliBusItem() { shortAddress = addr, type = DaliBusItemType.Unknown };
                            DaliEndpoint deviceEndPoint = new DaliEndpoint(port, ShortAddressToDeviceAddress(addr));
                            try
                            {
                                // If any read throws NoResponseException, the item becomes
                                // Bank0NotAvailable and keeps the fields already read before the
                                // failure.
                                busItem.gtin = deviceEndPoint.ReadGTIN();
                                Func<DriverSoftwareVersion, bool> isExtendedSwVerBound = null;
                                if (isExtended != null)
                                {
                                    // The lambda captures busItem, so it uses the GTIN read just
                                    // above. This is why the GTIN is read before the software
                                    // version.
                                    isExtendedSwVerBound = (DriverSoftwareVersion base_version) => isExtended(busItem.gtin, base_version);
                                }
                                busItem.swVersion = deviceEndPoint.ReadSwVersion(isExtendedSwVerBound);
                                busItem.serial = deviceEndPoint.ReadSerial();
                                busItem.productRevision = deviceEndPoint.ReadProductRevision();
                                busItem.memMapVersions = deviceEndPoint.ReadMemoryMapVersions();

                                uint numberOfLogical_CGUnit = deviceEndPoint.ReadNumberOfLogical_CGUnit();
                                // The index is read only when the device reports more than one
                                // logical unit; otherwise 0 is used.
                                uint logical_CGUnitIndex = numberOfLogical_CGUnit > 1 ? deviceEndPoint.ReadLogical_CGUnitIndex() : 0;
                                busItem.multiLogicalControlGearInfo = new MultiLogicalControlGearInfo(numberOfLogical_CGUnit, logical_CGUnitIndex);

                                logger.Trace("All control gear information succesfully read at address {}", addr);
                            }
                            catch (DaliPortHelper.NoResponseException)
                            {
                                // address existed (DaliPortHelper.PresentStatus.Present) but couldn't get basic device information e.g. GTIN, serialnumber, sw version
                                logger.Error(String.Format("Couldn't get basic DALI information for device at address {0}", addr));
                                // Its assumed that the other info read requests (bank0 other than GTIN), couldn't also get ganymede in bank 0 - but anyway the request goes over anyway
                                busItem.type = DaliBusItemType.Bank0NotAvailable;

                            }
                            catch (DaliPortHelper.MultipleResponseException)
                            {
                                //Multiple response for basic info
                                logger.Trace("Multiple responses for basic information at address {}", addr);
                                // The fields already read are cleared, because replies from
                                // several devices cannot be trusted for any one of them.
                                busItem.type = DaliBusItemType.Multiple;
                                busItem.gtin = 0;
                                busItem.swVersion = null;
                                busItem.serial = 0;
                            }
                            catch (Exception error)
                            {
                                logger.Error(error);
                                throw;
                            }

                            // The endpoint is kept even when the reads failed, so callers can
                            // still talk to that address.
                            results.Add((busItem, deviceEndPoint));
                            DaliDeviceFound?.Invoke(new DaliDeviceFoundArgs { busItem = busItem });
                        }
                        break;
                }
            }
            return results;
        }

        /// <summary>
        /// Sends one broadcast query for devices missing a short address. Any single reply gives an
        /// Unaddressed item and a collision gives MultipleUnaddressed, both with shortAddress 0xff.
        /// Silence returns null. Other exceptions are logged and rethrown.
        /// </summary>
        private DaliBusItem ListAnyUnaddressedDevice()
        {
            // check for unaddressed devices
            try
            {
                port.SendQuery(0xFF, Constants.QUERY_MISSING_SHORT_ADDRESS, 16);
                DaliBusItem busItem = new DaliBusItem
                {
                    type = DaliBusItemType.Unaddressed,
                    shortAddress = 0xff
                };
                DaliDeviceFound?.Invoke(new DaliDeviceFoundArgs { busItem = busItem });
                return busItem;
            }
            catch (DaliPortHelper.MultipleResponseException)
            {
                DaliBusItem busItem = new DaliBusItem
                {
                    type = DaliBusItemType.MultipleUnaddressed,
                    shortAddress = 0xff
                };
                DaliDeviceFound?.Invoke(new DaliDeviceFoundArgs { busItem = busItem });
                return busItem;
            }
            catch (DaliPortHelper.NoResponseException) { }
            catch (Exception error)
            {
                logger.Error(error);
                throw;
            }
            return null;
        }

        /// <summary>
        /// Addressed devices come first in the result, and at most one unaddressed item is appended
        /// at the end.
        /// </summary>
        public List<(DaliBusItem, IDaliEndpoint)> ListDaliBus(IsElvotraExtendedSwVerDelegate isExtended)
        {
            // listing scheme: see Appendix E in part 250 of the DALI standard
            List<(DaliBusItem, IDaliEndpoint)> results = new List<(DaliBusItem, IDaliEndpoint)>();

            results.AddRange(ListAllDevicesWithShortAddresses(isExtended));

            DaliBusItem unaddressedDevice = ListAnyUnaddressedDevice();
            if (unaddressedDevice != null)
                results.Add((unaddressedDevice, null));

            return results;
        }


        /// <summary>
        /// Lists the bus, fixes the first problem found, and lists again, until a listing has no
        /// unaddressed or collided item. Unaddressed devices get a broadcast assignment. A collided
        /// short address gets an assignment aimed only at that address. The returned list is the
        /// last, clean listing.
        /// </summary>
        public List<(DaliBusItem, IDaliEndpoint)> ReprogramBusAddresses()
        {
            List<(DaliBusItem, IDaliEndpoint)> busItems = null;
            bool isReady = false;
            while (isReady == false)
            {
                // No extended-version check is passed, so software versions are read without one
                // during reprogramming.
                busItems = ListDaliBus(null);

                // device type is extern to "isReady" because call to 'AssignShortAddresses' has to be after the previous foreach loop
                isReady = true;
                foreach ((DaliBusItem, IDaliEndpoint) tuple in busItems)
                {
                    // Assign unique addresses
                    if (tuple.Item1.type == DaliBusItemType.Unaddressed || tuple.Item1.type == DaliBusItemType.MultipleUnaddressed)
                    {
                        // Assign regardless of apparent current address
                        foreach (byte assignedAddr in AssignShortAddresses(busItems.Select(a => a.Item1.shortAddress), 255).Item1)
                        {
                            // Each newly programmed short address is reported through the
                            // reassignment callback.
                            DaliAddressesReassigned?.Invoke(new DaliAddressesReassignArgs { info = $"Programmed short address {assignedAddr}" });
                        }
                        // The break together with the cleared flag makes the bus be listed again,
                        // because the addresses just changed and the current listing is stale.
                        isReady = false;
                        break;
                    }

                    // detect multiple devices at same address
                    if (tuple.Item1.type == DaliBusItemType.Multiple)
                    {
                        // Assign addresses only to devices at specified address
                        foreach (byte assignedAddr in AssignShortAddresses(busItems.Select(a => a.Item1.shortAddress), DaliNetwork.ShortAddressToDeviceAddress(tuple.Item1.shortAddress)).Item1)
                        {
                            // Every short address in use, including the collided one, is passed as
                            // in use. New addresses avoid it, while the last device left at it
                            // keeps it.
                            DaliAddressesReassigned?.Invoke(new DaliAddressesReassignArgs { info = $"Programmed short address {assignedAddr}" });
                        }

                        isReady = false;
                        break;
                    }
                }
            }
            return busItems;
        }

        /// <summary>
        /// Reports which scan is starting, converts the in-use short addresses to device bytes, and
        /// runs the search. The tuple gives the programmed short addresses, which is null after an
        /// unexpected error, and the device-address list.
        /// </summary>
        public (List<byte>, List<byte>) AssignShortAddresses(IEnumerable<byte> currentAddressesInUse, byte deviceAddress)
        {
            if (deviceAddress == 255)
            {
                DaliAddressesReassigned?.Invoke(new DaliAddressesReassignArgs { info = $"Scanning for devices without unique short address..." });
            }
            else
            {
                DaliAddressesReassigned?.Invoke(new DaliAddressesReassignArgs { info = $"Scanning for devices with short address {DeviceAddressToShortAddress(deviceAddress)}..." });
            }


            List<byte> deviceAddresses = new List<byte>();
            foreach (byte b in currentAddressesInUse)
            {
                // 255 marks unaddressed items, so it is left out of the in-use list.
                if (b != 255)
                {
                    deviceAddresses.Add(ShortAddressToDeviceAddress(b));
                }
            }
            // deviceAddresses is passed by reference and grows during the search, so the second
            // tuple item also holds the newly programmed device addresses.
            return (AssignAllShortAddresses(deviceAddresses, deviceAddress), deviceAddresses);
        }

    }
}
