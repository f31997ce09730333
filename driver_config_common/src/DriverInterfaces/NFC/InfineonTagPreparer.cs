/*
 * Prepares Infineon tags for both reads and writes in the same way, through the shared helper.
 * Access is first probed by reading block 11 and writing it back unchanged. If that fails, the tag
 * is reset to ready and a key derived from its UID is written to block 12.
 */
using NLog;
using System;
using System.Linq;

namespace driver_config_common.src.DriverInterfaces.NFC
{
    class InfineonTagPreparer : ITagPreparer
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public static uint accessCode1Bank = 12;
        public static uint accessCode2Bank = 3;

        private readonly I_ISOTag tag;
        private readonly IGeneralTagPrepareHelper prepareHelper;

        public InfineonTagPreparer(I_ISOTag tag, IGeneralTagPrepareHelper prepareHelper)
        {
            this.tag = tag;
            this.prepareHelper = prepareHelper;
        }

        public bool PrepareRead()
        {
            return prepareHelper.Prepare(CheckIfArea1Access, UnlockMemory);
        }

        public bool PrepareWrite()
        {
            return prepareHelper.Prepare(CheckIfArea1Access, UnlockMemory);
        }

        private bool CheckIfArea1Access()
        {
            if(tag.Read(11, out var accessCode2Value) != 0)
            {
                return false;
            }

            var emptyCode = new byte[] { 0, 0, 0, 0 };

            // Four zero bytes in block 11 are treated as no access, and the unlock is then
            // attempted.
            if (Enumerable.SequenceEqual(accessCode2Value, emptyCode)){
                return false;
            }

            // Writing the read value back leaves the content unchanged. A zero status counts as
            // confirmed write access.
            return tag.Write(11, accessCode2Value) == 0; 
        }

        public bool PresentArea1AccessCode(byte[] keyBytes)
        {
            // Success requires one specific non-SUCCESS write status together with one specific
            // ISO error code, not a plain SUCCESS.
            return tag.Write((byte)accessCode1Bank, keyBytes) == 0x95 && tag.GetLastISOErrorCode() == 0x0F; 
        }

        public bool UnlockMemory()
        {
            try
            {
                if(!tag.ResetToReady())
                {
                    return false;
                }

                var keyBytes = uidToKeyBytes(tag.Uid);

                return PresentArea1AccessCode(keyBytes);
            } catch (Exception e)
            {
                logger.Error(e);
                return false;
            }
        }

        private static byte[] uidToKeyBytes(string uid)
        {
            byte[] bank_12 = BitConverter.GetBytes(NFCUnlockKeyConverter.GetUnlockKey(uid));
            // Reversing the BitConverter output puts the most significant byte first on a
            // little-endian machine.
            Array.Reverse(bank_12);
            return bank_12;
        }
    }
}
