/*
 * Holds the byte values of DALI forward frames. The outer class gives commands that follow a
 * device address byte. The nested class gives special commands that take the address byte's place,
 * with their operand in the second byte. Gear memory access combines both: DTR1 and DTR0 are set
 * through special commands, then READ_MEMORY_LOCATION or WRITE_MEMORY_LOCATION_NO_REPLY acts on
 * bank DTR1 at address DTR0.
 */
namespace driver_config_common.src.DriverInterfaces.DALI
{
    /// <summary>
    /// DALI control gear commands (IEC 62386-102), sent after a device address byte. Scripts name
    /// them, and DaliNetwork.GetCommandByName finds them by field name, so every field must stay a
    /// public static byte.
    /// </summary>
    public static class Constants
    {
        public const byte OFF = 0x00;
        public const byte UP = 0x01;
        public const byte DOWN = 0x02;
        public const byte STEP_UP = 0x03;
        public const byte STEP_DOWN = 0x04;
        public const byte RECALL_MAX_LEVEL = 0x05;
        public const byte RECALL_MIN_LEVEL = 0x06;
        /// <summary>
        /// IEC 62386-102 acts on the configuration commands from RESET up to ENABLE_WRITE_MEMORY
        /// only when the same frame arrives twice in quick succession.
        /// </summary>
        public const byte RESET = 0x20;
        public const byte STORE_ACTUAL_LEVEL_IN_DTR0 = 0x21;
        public const byte SAVE_PERSISTENT_VARIABLES = 0x22;
        public const byte SET_OPERATING_MODE = 0x23;
        public const byte RESET_MEMORY_BANK = 0x24;
        public const byte IDENTIFY_DEVICE = 0x25;
        /// <summary>
        /// These SET commands take their new value from DTR0, so DTR0 must be loaded first.
        /// </summary>
        public const byte SET_MAX_LEVEL = 0x2A;
        public const byte SET_MIN_LEVEL = 0x2B;
        public const byte SET_SYSTEM_FAILURE_LEVEL = 0x2C;
        public const byte SET_POWER_ON_LEVEL = 0x2D;
        public const byte SET_FADE_TIME = 0x2E;
        public const byte SET_FADE_RATE = 0x2F;
        public const byte SET_EXTENDED_FADE_TIME = 0x30;
        public const byte SET_SHORT_ADDRESS = 0x80;
        /// <summary>
        /// Until the gear has received this, WRITE_MEMORY_LOCATION_NO_REPLY changes nothing.
        /// </summary>
        public const byte ENABLE_WRITE_MEMORY = 0x81;
        public const byte QUERY_STATUS = 0x90;
        public const byte QUERY_CONTROL_GEAR_PRESENT = 0x91;
        public const byte QUERY_LAMP_FAILURE = 0x92;
        public const byte QUERY_LAMP_POWER_ON = 0x93;
        public const byte QUERY_LIMIT_ERROR = 0x94;
        public const byte QUERY_RESET_STATE = 0x95;
        public const byte QUERY_MISSING_SHORT_ADDRESS = 0x96;
        public const byte QUERY_VERSION_NUMBER = 0x97;
        public const byte QUERY_CONTENT_DTR0 = 0x98;
        public const byte QUERY_DEVICE_TYPE = 0x99;
        public const byte QUERY_PHYSICAL_MINIMUM = 0x9A;
        public const byte QUERY_POWER_FAILURE = 0x9B;
        public const byte QUERY_CONTENT_DTR1 = 0x9C;
        public const byte QUERY_CONTENT_DTR2 = 0x9D;
        public const byte QUERY_OPERATING_MODE = 0x9E;
        public const byte QUERY_LIGHT_SOURCE_TYPE = 0x9F;
        public const byte QUERY_ACTUAL_LEVEL = 0xA0;
        public const byte QUERY_MAX_LEVEL = 0xA1;
        public const byte QUERY_MIN_LEVEL = 0xA2;
        public const byte QUERY_POWER_ON_LEVEL = 0xA3;
        public const byte QUERY_SYSTEM_FAILURE_LEVEL = 0xA4;
        public const byte QUERY_FADE_TIME_FADE_RATE = 0xA5;
        public const byte QUERY_EXTENDED_FADE_TIME = 0xA8;
        public const byte QUERY_CONTROL_GEAR_FAILURE = 0xAA;
        /// <summary>
        /// Answers the byte of bank DTR1 at address DTR0 and then increments DTR0, so consecutive
        /// reads walk through a bank.
        /// </summary>
        public const byte READ_MEMORY_LOCATION = 0xC5;

        /// <summary>Device type 8 (colour control) extended query; DTR0 selects the value.</summary>
        public const byte QUERY_COLOUR_VALUE = 0xFA;
        /// <summary>
        /// Operand of ENABLE_DEVICE_TYPE, which must precede a device type 8 extended command such
        /// as QUERY_COLOUR_VALUE.
        /// </summary>
        public const byte DEVICE_TYPE_COLOUR_CONTROL = 8;

        /// <summary>
        /// Special commands, sent in place of the address byte, and the answers a compare gives.
        /// </summary>
        public static class Addressing_Commands
        {
            public const byte SET_CONTENT_DTR0 = 0xA3;
            public const byte INITIALISE = 0xA5;
            public const byte RANDOMISE = 0xA7;
            public const byte COMPARE = 0xA9;
            /// <summary>
            /// Together the three bytes form the 24-bit search address that COMPARE checks each
            /// gear's random address against.
            /// </summary>
            public const byte SEARCHADDRH = 0xB1;
            public const byte SEARCHADDRM = 0xB3;
            public const byte SEARCHADDRL = 0xB5;
            public const byte SET_SHORT_ADDRESS = 0xB7;
            public const byte ENABLE_DEVICE_TYPE = 0xC1;
            public const byte SET_CONTENT_DTR1 = 0xC3;
            public const byte SET_CONTENT_DTR2 = 0xC5;
            /// <summary>
            /// Like READ_MEMORY_LOCATION this increments DTR0 after each byte, so a multi-byte
            /// value goes out as a run of frames after a single DTR0 setting.
            /// </summary>
            public const byte WRITE_MEMORY_LOCATION_NO_REPLY = 0xC9;

            /// <summary>
            /// A gear answers yes with 0xFF.
            /// </summary>
            public const byte YES_VALUE = 0xFF;
            public const byte NO_VALUE = 0x00;
        }
    }
}
