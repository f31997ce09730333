/*
 * Holds the fixed English text of the user interface as public string constants: status and log
 * messages, button and mode labels, and tooltips. Several values are composite format strings with
 * {0} and {1} slots for callers to fill. A few begin or end with a space or a colon so that other
 * text can be joined to them directly.
 */
using System;

namespace driver_config_common
{
    /// <summary>
    /// Only constants, so an instance would hold no state and members are read as
    /// LanguageDefinition.Name. Because they are const, each value is copied into every assembly
    /// that uses it when that assembly is built, so a changed text only shows once those assemblies
    /// are rebuilt too.
    /// </summary>
    public class LanguageDefinition
    {
        /// <summary>
        /// Plain field labels with no separator at the end, unlike DeviceConfiguration below.
        /// </summary>
        public const string Filename = "Filename";
        public const string DeviceGtin = "GTIN";
        public const string DeviceSerial = "Serial";
        /// <summary>
        /// The only device label ending in a colon and a space, so a value can be appended straight
        /// after it, e.g. joining "X" gives "Configuration: X".
        /// </summary>
        public const string DeviceConfiguration = "Configuration: ";
        public const string DeviceSwVersion = "Sw Version";
        public const string DeviceName = "Name";

        /// <summary>
        /// Revision labels follow the same bare style as the device labels above.
        /// </summary>
        public const string ProductRevision = "Product Revision";

        public const string HardwareRevision = "Hardware Revision";

        /// <summary>
        /// Composite format string whose {0} takes the version, e.g. string.Format(WelcomeHdc,
        /// "1.2") fills the slot; string.Format throws a FormatException if no argument is supplied
        /// for {0}.
        /// </summary>
        public const string WelcomeHdc = "Elvotra Driver Configurator version {0}";
        /// <summary>
        /// Same single {0} slot as WelcomeHdc; the two differ only in the program name.
        /// </summary>
        public const string WelcomeHpp = "Elvotra Production Prommer version {0}";
        /// <summary>
        /// {0} takes the adapter; AdapterConnected, AdapterRemoved and AdapterSelected share this
        /// one-slot shape, so the same argument can format any of them.
        /// </summary>
        public const string AdapterConnected = "Adapter {0} connected!";
        public const string AdapterRemoved = "Adapter {0} removed!";
        public const string AdapterSelected = "Adapter {0} selected!";
        /// <summary>
        /// Unlike the adapter messages above, these two have no slot and are shown as fixed names.
        /// </summary>
        public const string NfcAdapterSelected = "NFC Adapter";
        public const string NfcNoAdapterSelected = "No Adapter";
        public const string NotificationNppConfigLoadFail = "EVDARIA Production Programmer is not able to recognize the loaded configuration.";
        /// <summary>
        /// {0} takes the address, e.g. 5 gives "Address 5 selected!".
        /// </summary>
        public const string AddressSelected = "Address {0} selected!";
        /// <summary>
        /// Messages come in On/Off pairs for the DALI automatic mode and the three NFC automatic
        /// modes; within each pair only "activated" versus "deactivated" differs.
        /// </summary>
        public const string AutomaticModeOn = "Automatic mode activated!";
        public const string AutomaticModeOff = "Automatic mode deactivated!";
        public const string NfcAutomaticUploadModeOn = "NFC Automatic write mode activated!";
        public const string NfcAutomaticUploadModeOff = "NFC Automatic write mode deactivated!";
        public const string NfcAutomaticBatchUploadModeOn = "NFC Automatic batch write mode activated!";
        public const string NfcAutomaticBatchUploadModeOff = "NFC Automatic batch write mode deactivated!";
        public const string NfcAutomaticDownloadModeOn = "NFC Automatic read mode activated!";
        public const string NfcAutomaticDownloadModeOff = "NFC Automatic read mode deactivated!";
        public const string SingleUnaddressedDeviceFound = "Single unaddressed device found, using broadcast address";
        public const string UploadingConfiguration = "Uploading configuration..";
        public const string WaitingDevices = "Waiting for devices..";
        public const string Ready = "Ready.";
        public const string ReadingDeviceInfo = "Reading device info..";
        public const string ReadingDeviceConfiguration = "Reading device configuration..";
        public const string ShortAddressOutOfRange = "Short address out of range!";
        /// <summary>
        /// Short mode labels whose texts differ from their names, e.g. AutomaticModeNfc reads "NFC
        /// Automatic write/read".
        /// </summary>
        public const string AutomaticMode = "DALI Automatic Mode";

        public const string DaliAutomaticWriteMode = "Automatic Write";
        public const string AutomaticModeNfc = "NFC Automatic write/read";

        public const string Adapter = "Adapter";
        public const string Address = "Address";
        public const string Load = "Load";
        public const string Save = "Save";
        /// <summary>
        /// Named Upload but shown as "Write", the same wording that TooltipButtonUpload uses for
        /// this action; to relabel the button, change the text here and keep the name, which
        /// callers refer to.
        /// </summary>
        public const string Upload = "Write";
        public const string SavingConfiguration = "Saving configuration..";
        public const string LoadingConfiguration = "Loading configuration..";
        public const string IncompatibleConfiguration = "Incompatible driver configuration.";
        /// <summary>
        /// Two slots in a fixed order, {0} for the device and {1} for the address, e.g. arguments
        /// "D" and 5 give "Found D in address 5, uploading..."; swapping the arguments swaps them
        /// in the message.
        /// </summary>
        public const string DeviceFoundInAddress = "Found {0} in address {1}, uploading...";
        /// <summary>
        /// {0} takes the device.
        /// </summary>
        public const string FoundDevice = "Found device {0}";
        public const string SettingShortAddress = "Setting short address..";
        public const string RemovingShortAddress = "Removing short address..";
        public const string Verifying = "Verifying..";
        public const string VerifyOk = "Verify ok!";
        public const string VerifyFailed = "Verify failed!";
        public const string UploadFailed = "Upload failed!";
        public const string UploadComplete = "Upload complete!";
        /// <summary>
        /// {0} is the target and {1} the serial code, e.g. 3 and "AB12" give "Uploading to 3,
        /// serial code AB12".
        /// </summary>
        public const string UploadingAddressSerial = "Uploading to {0}, serial code {1}";
        public const string ScanDevices = "Scan Bus";
        public const string OpenLogger = "Open Logger";
        public const string DumpDALIMemoryBanks = "Dump DALI Banks";
        public const string DumpNFCMemory = "Dump NFC Memory";
        public const string ScanningDevices = "Scanning devices..";
        public const string ReadDeviceData = "Read";
        public const string IdentifyDevice = "Identify";
        public const string DeviceParameters = "Device Parameters";
        /// <summary>
        /// Error texts with no slots, so they are shown exactly as written.
        /// </summary>
        public const string ErrorMultipleResponse = "Multiple response!";
        public const string ErrorNoResponse = "Driver didn't respond to a query";
        public const string ErrorTimeout = "Timeout!";
        public const string Control = "Control";
        /// <summary>
        /// Upper-case display texts; they differ from what bool.ToString returns ("True", "False"),
        /// so they cannot stand in for it when text is parsed back.
        /// </summary>
        public const string True = "TRUE";
        public const string False = "FALSE";
        public const string Unknown = "UNKNOWN";
        public const string LightLevel = "Light Level";
        public const string ActiveColourTemperature = "Active Colour Temperature (K)";
        public const string NewShortAddress = "New Short Address";
        public const string Set = "Set";
        /// <summary>
        /// Named RemoveShortAddress but shown as "Remove"; likewise SetLightLevelToZeroButton reads
        /// "Off".
        /// </summary>
        public const string RemoveShortAddress = "Remove";
        public const string SetLightLevelToZeroButton = "Off";
        public const string Parameter = "Parameter";
        public const string Value = "Value";
        public const string Unit = "Unit";
        public const string Broadcast = "BROADCAST";

        /// <summary>
        /// Tooltips follow. Several pair with a label above that has the same name without the
        /// Tooltip prefix, e.g. TooltipAssignShortAddresses with AssignShortAddresses, and
        /// TooltipLightLevel with LightLevel.
        /// </summary>
        public const string TooltipSwitchControlEnabled = "Enable switch control";
        public const string TooltipAutomaticMode = "Automatic write is a feature for batch configuration of LED drivers. When activated the Dali bus is polled constantly to find devices compatible with current configuration and the settings are transferred to the device. See documentation for further information";
        public const string TooltipSetShortAddress = "Set new short address for the device";
        public const string TooltipRemoveShortAddress = "Remove short address of the device. You can configure a single unaddressed devices using broadcast addressing";
        public const string TooltipSetLightLevelToZeroButton = "Set Light level to 0";
        public const string TooltipComboboxAdapter = "Select connection method used";
        public const string TooltipComboboxAddress = "Select driver address to be configured - use 'scan bus' button to populate";
        public const string AssignShortAddresses = "Assign short addresses";
        public const string TooltipAssignShortAddresses = "Check this box to assign short addresses for unaddressed / conflicting devices during scan";
        public const string TooltipNtcEnabled = "Enable multifunction terminal to operate as NTC terminal";
        public const string TooltipCloStartLevel = "Constant light output init level (percentage)";
        /// <summary>
        /// The text gives the unit as 1000 hours, so a shown value of 50 reads as 50,000 hours.
        /// </summary>
        public const string TooltipCloLifeTime = "Constant light output time to reach full level (1000 hours)";
        public const string TooltipCloEnable = "Enable Constant Light Output";
        /// <summary>
        /// Both OEM tooltips state a 48-bit value, whose largest value is 2^48 − 1 =
        /// 281474976710655.
        /// </summary>
        public const string TooltipOemGtin = "OEM GTIN (48 bit value)";
        public const string TooltipOemIdNumber = "OEM identification number (48 bit value)";
        public const string TooltipChannel1Tc = "Cold channel LED color temperature";
        public const string TooltipChannel2Tc = "Warm channel LED color temperature";
        /// <summary>
        /// Channel 1 is described as cold and channel 2 as warm in both the Tc pair and the Ty
        /// pair.
        /// </summary>
        public const string TooltipChannel1Ty = "Cold channel LED Lumen output value";
        public const string TooltipChannel2Ty = "Warm channel LED Lumen output ";
        public const string TooltipPowerOnColourTc = "Color temperature on which the driver starts up";
        public const string TooltipPowerOnLastColour = "After mains break driver starts to color temperature before mains off";
        /// <summary>
        /// Start-up and system-failure levels each come as a DALI-level variant and a Percentage
        /// variant.
        /// </summary>
        public const string TooltipPowerOnLevel = "Light level on which the driver starts up - DALI level";
        public const string TooltipPowerOnLevelPercentage = "Light level on which the driver starts up - Percentage level";
        public const string TooltipPowerOnLastLevel = "After mains break driver starts to light level before mains off";
        public const string TooltipSystemFailureColourTc = "In a situation of system failure, the light color temperature on which the lights go into";
        public const string TooltipSystemFailureColourDisabled = "If enabled, in case of system failure driver keeps the color temperature same as before failure.";
        /// <summary>
        /// These strings contain an en dash (–) rather than a hyphen, as do
        /// TooltipLinearDimmingCurve and TooltipSimpleControl, so the file's encoding must preserve
        /// that character.
        /// </summary>
        public const string TooltipSystemFailureLevel = "In a situation of system failure, the light level on which the lights go into – DALI level";
        public const string TooltipSystemFailureLevelPercentage = "In a situation of system failure, the light level on which the lights go into – Percentage level";
        public const string TooltipSystemFailureLevelDisabled = "If checked, in case of system failure driver keeps the light level same as before failure.";
        public const string TooltipLinearDimmingCurve = "Change driver dimming curve from logarithmic to linear – driver default setting logarithmic";
        public const string TooltipMinLevel = "Minimum level to which the driver can be dimmed into";
        public const string TooltipMaxLevel = "Maximum level to which the driver can be dimmed into";
        public const string TooltipSimpleControl = "Enable Direct Control – Driver dimming control by short circuiting multifunction terminal";
        public const string TooltipIsetBySw = "Enable driver programmable output current setting";
        public const string TooltipOutputCurrent = "The desired driver output current in milliamperes";
        public const string TooltipNtcValue = "NTC trigger value (see documentation)";
        public const string TooltipButtonLoad = "Load settings from a file";
        public const string TooltipWriteShortAddress = "Check this if you want to write the short address of the device the configuration is originally from";
        public const string TooltipButtonSave = "Save settings to a file";
        public const string TooltipButtonUpload = "Write the configuration to connected driver";
        public const string TooltipButtonScan = "Scan devices connected";
        public const string TooltipButtonIdentify = "The driver in selected address flashes to physically identify the device";
        public const string TooltipButtonReadDeviceData = "Read the current settings from a connected / selected driver";
        public const string SetAsPowerOnLevel = "Set as power on level";
        public const string SetAsPowerOnColour = "Set as power on colour";
        public const string SetAsSystemFailureLevel = "Set as system failure level";
        public const string SetAsSystemFailureColour = "Set as system failure colour";
        /// <summary>
        /// These four tooltips say the setting only takes effect after UPLOAD; the button they mean
        /// is labelled by Upload, whose text is "Write".
        /// </summary>
        public const string TooltipSetAsPowerOnLevel = "Set current level as power on level. You need to use UPLOAD to transfer the setting";
        public const string TooltipSetAsPowerOnColour = "Set current colour as power on colour. You need to use UPLOAD to transfer the setting";
        public const string TooltipSetAsSystemFailureLevel = "Set current level as system failure level. You need to use UPLOAD to transfer the setting";
        public const string TooltipSetAsSystemFailureColour = "Set current colour as system failure colour. You need to use UPLOAD to transfer the setting";
        public const string TooltipLightLevel = "Light dimming level - DALI level";
        public const string TooltipActiveColourTemperature = "Colour Temperature in Kelvins";
        public const string TooltipButtonCreate = "Create virtual configuration for LED-driver";
        public const string TooltipDaliOneAddressModeEnabled = "Enable one address mode for multichannel device";
        public const string TooltipOutputChannel = "Selected output channel";
        public const string TooltipButtonNfcAutomaticMode = "Automatic Mode for configuring multiple LED-drivers with NFC";
        public const string LampFailure = "Lamp failure!";

        #region smart

        /// <summary>
        /// Label for the create action that TooltipButtonCreate describes.
        /// </summary>
        public const string ButtonCreate = "Create";

        #endregion
        #region nfc
        /// <summary>
        /// Short NFC status texts with no slots.
        /// </summary>
        public const string NfcWait = "Wait...";
        public const string NfcWaiting = "Waiting...";
        public const string NfcOk = "OK";
        public const string NfcFail = "FAIL";
        public const string NfcVerifyFail = "Verify fail";
        public const string NfcUploadFail = "Upload fail";
        public const string NfcReady = "Ready";
        /// <summary>
        /// All four are 21 characters long: "Waiting for device" followed by three characters that
        /// are dots or trailing spaces. Any one can therefore replace another without changing the
        /// text length, and trimming the spaces would break that.
        /// </summary>
        public const string NfcWait1 = "Waiting for device   ";
        public const string NfcWait2 = "Waiting for device.  ";
        public const string NfcWait3 = "Waiting for device.. ";
        public const string NfcWait4 = "Waiting for device...";
        public const string NfcScan = "Scanning...";
        /// <summary>
        /// Named NfcReading and NfcWriting but shown as "Downloading" and "Uploading".
        /// </summary>
        public const string NfcReading = "Downloading";
        public const string NfcReadFail = "Reading NFC device failed";
        public const string NfcDeviceNotFound = "NFC device not found";
        public const string NfcWriting = "Uploading";
        public const string NfcUploadReady = "Upload ready";
        public const string NfcAlreadyProgrammed = "Device is already programmed";
        /// <summary>
        /// Same text as NfcAlreadyProgrammed, but a separate constant, so editing one leaves the
        /// other unchanged.
        /// </summary>
        public const string NfcAlreadyProgrammedInBatch = "Device is already programmed";
        public const string NfcRemoveDevice = "Please remove driver";
        public const string NfcWriteLogFile = "Write log file";
        public const string SavedConfiguration = "Saved configuration";
        /// <summary>
        /// Starts in lower case with no leading space, so any text joined in front of it must
        /// supply its own separating space.
        /// </summary>
        public const string LoadedSuccesfully = "loaded succesfully.";
        public const string NfcAutomaticMode = "NFC Automatic Mode";
        public const string NfcAutomaticReadMode = "Automatic read";
        public const string NfcAutomaticWriteMode = "Automatic write";
        public const string NfcReadWrongNumberOfDrivers = "Multiple drivers detected";
        public const string NfcReaderUnknownError = "Unkown NFC reader error. Please try again";
        public const string NfcWriteLogFileButton = "Write Log";
        public const string NfcWriteBatchReady = "Batch ready";
        /// <summary>
        /// Hdc and Hpp variants, matching the two welcome strings.
        /// </summary>
        public const string NfcLogFileDialogTitleHdc = "Save EVDARIA Configurator LOG file";
        public const string NfcLogFileDialogTitleHpp = "Save EVDARIA Production Programmer LOG file";
        public const string NfcWriteCounterButton = "Write counter";
        public const string NfcSetBatchRun = "Batch Write";
        public const string NfcWriteCounterResetButton = "Reset";
        /// <summary>
        /// Started1 ends with a space and Started2 begins with one, so Started1 + "a.log" +
        /// Started2 gives "New log-file a.log created".
        /// </summary>
        public const string NfcLogFileStarted1 = "New log-file ";
        public const string NfcLogFileStarted2 = " created";
        public const string NfcLogFileStopped = "Log-file closed";
        public const string NfcNotCompatibleDevice = "Not compatible NFC device found";
        /// <summary>
        /// Ends with ": " so a number can follow directly, e.g. 12 gives "Write counter value: 12".
        /// </summary>
        public const string NfcWriteCounterValue = "Write counter value: ";
        public const string NfcBatchWindowTitle = "Batch size";
        public const string NfcBatchWindowOkButton = "OK";
        public const string NfcBatchWindowCancelButton = "Cancel";
        public const string NfcEnterBatchSize = "Enter batch size:";

        /// <summary>
        /// Pair with NfcWriteCounterButton and NfcWriteCounterResetButton above by name.
        /// </summary>
        public const string TooltipNfcWriteCounterButton = "Enable Automatic write counter";
        public const string TooltipNfcSetRun = "Set batch size and activate batch run counter";
        public const string TooltipNfcWriteCounterResetButton = "Reset Automatic write counter value";
        public const string TooltipNfcAutomaticReadMode = "Automatic read for NFC protocol supporting drivers. When activated the NFC protocol supporting device is polled constantly. See documentation for further information";
        public const string TooltipNfcAutomaticWriteMode = "Automatic write for NFC protocol supporting drivers. When activated the NFC protocol supporting device is polled constantly. See documentation for further information";
        public const string TooltipNfcWriteLogFile = "Write status log file to disk drive";
        #endregion

        #region Generic features
        /// <summary>
        /// Texts for the generic feature settings, grouped by feature.
        /// </summary>
        public const string TooltipEnableDisableTunableWhiteMode = "Enable / Disable Tunable White Mode";
        public const string TooltipEnableDisableDualChannelMode = "Enable / Disable DualControl";

        public const string TooltipDCDetectionDisable = "Enable / Disable the DC Emergency feature";
        public const string TooltipDCDetectionLevelToSet = "Light level percentage to set when DC detected";
        public const string TooltipDCDetectionAllowDimming = "Allow dimming when DC is detected";

        public const string TooltipEnableInternalThermalProt = "Enable / Disable internal thermal protection";
        public const string TooltipInternalThermalProtDeratingTemp = "The derating temperature value which at the overtemperature protection activates and starts to decrease the light output to the 70 % light level of the nominal light level.";
        public const string TooltipInternalThermalProtShutdownTemp = "The shutdown temperature value which at the overtemperature protections shutdown level activates and the light output is decreased to zero.";
        public const string TooltipInternalThermalProtAbsMax = "The maximum temperature for the unit.";
        public const string TooltipInternalThermalProtDeratingLevel = "The level to set when thermal derating is active.";

        public const string TooltipMultiChannelChannel1CurrentValue = "The current value for channel 1";
        public const string TooltipMultiChannelChannel2CurrentValue = "The current value for channel 2";
        public const string TooltipMultiChannelTotalCurrentValue = "The sum current of all channels combined";
        public const string TooltipMultiChannelPowerDescription = "The calculated sum power of all channels combined";
        public const string TooltipMultiChannelVoltageDescription = "Expected voltage to be used for power calculations";

        public const string SmartData = "Smart Data";

        public const string TooltipFreedomeSecurityCodeCode1Explanation = "The password for luminaire manufacturer specific data. Security Code 1 default value is 0x1234, which can be changed by luminaire manufacturer.";

        /// <summary>
        /// From here the names use underscores; they are still referenced by their exact spelling.
        /// </summary>
        public const string Tooltip_DualChannel_Settings_PoLL_Enabled = "Enable Power On Last Level";

        /// <summary>
        /// Corridor Control texts: presence and absence levels, fade times and hold periods.
        /// </summary>
        public const string Tooltip_corridor_control_presence_level = "The level to set once mains voltage is present at DALI terminals with Corridor Control enabled.";

        public const string Tooltip_corridor_control_absence_level = "The level that is faded to once mains voltage is no longer present at the DALI terminals.";

        public const string Tooltip_corridor_control_fade_in_time = "The time taken to fade to Presence level from previous level.";

        public const string Tooltip_corridor_control_fade_out_time = "The time taken to fade from Presence level to Absence level.";

        public const string Tooltip_corridor_control_presence_light_prolong_time = "The time that presence level is kept up once mains voltage is no longer present at the DALI terminals.";

        public const string Tooltip_corridor_control_absence_light_period = "How long to keep level at Absence level before turning light off.";

        /// <summary>
        /// Goes with the absence light period above, standing for an unlimited period.
        /// </summary>
        public const string Tooltip_corridor_control_absence_light_period_infinity_checkbox = "Check to keep level at Absence level indefinitely.";

        public const string Tooltip_driver_mode_select_1_dali_enable = "Enable DALI communication";

        public const string Tooltip_driver_mode_select_1_swc_enable = "Enable SwitchControl on DALI terminals";

        public const string Tooltip_driver_mode_select_1_corridor_control_enable = "Enable Corridor Control on DALI terminals";

        public const string Tooltip_fade_to_black_1_ftb_enabled = "Enable smooth fade to black from low DALI levels";

        /// <summary>
        /// Each long initializer spans several lines; the line breaks and the lone semicolon do not
        /// change the value.
        /// </summary>
        public const string Tooltip_LuminaireMaintenanceData_RatedMedianUsefulLifeOfLuminaire =
            "The rated median useful life time of the luminaire (including light source and other components) as defined in IEC62722-2-1:2014"
            ;
        /// <summary>
        /// Contains a degree sign, so the file's encoding must preserve it.
        /// </summary>
        public const string Tooltip_LuminaireMaintenanceData_InternalControlGearReferenceTemperature =
            "Value of Control Gear Temperature at tq = 25°C, at rated luminaire power(at 100% dimming level)."
            ;
        public const string Tooltip_LuminaireMaintenanceData_RatedMedianUsefulLightSourceStarts =
            "The rated median useful light source starts of the luminaire."
            ;

        /// <summary>
        /// Same wording as the texts for TooltipEnableDisableTunableWhiteMode and the mode toggles
        /// above, but held in separate constants.
        /// </summary>
        public const string Tooltip_driver_mode_select_2_TW_enable =
            "Enable Tunable White Mode"
            ;
        public const string Tooltip_driver_mode_select_2_DualChannel_enable =
            "Enable Dual Channel Mode"
            ;
        public const string Tooltip_driver_mode_select_2_Singleaddress_enable =
            "Enable Single Address Mode"
            ;
        #endregion

    }
}
