using System;

namespace driver_config_common.src.DriverInterfaces.NFC
{
    /// <summary>
    /// Derives a tag's 32-bit unlock key from its UID.
    /// </summary>
    public static class NFCUnlockKeyConverter
    {
        /// <summary>
        /// The UID is read as a 64-bit hex number and its two halves are XORed, so for example
        /// "E005000012345678" gives 0xE0050000 ^ 0x12345678 = 0xF2315678.
        /// </summary>
        public static uint GetUnlockKey(string uid)
        {
            ulong uidValue = Convert.ToUInt64(uid, 16);
            return (uint)(uidValue >> 32) ^ (uint)uidValue;
        }
    }
}
