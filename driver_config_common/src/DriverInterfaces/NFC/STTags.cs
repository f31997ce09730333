using FEDM.Core.TagHandler;
using NLog;
using OBID;
using System;

namespace driver_config_common.src.DriverInterfaces.NFC
{
    /// <summary>
    /// An M24LR tag: block access goes through the plain ISO tag, and the password is presented
    /// through the tag's own handler.
    /// </summary>
    public class ST_ISOTag : I_ISOTag
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private readonly ISOTag isoTag;
        private readonly TH_ISO15693_STM_M24LR64R stTag;
        private readonly FedmIscReader reader;

        public ST_ISOTag(ISOTag isoTag, TH_ISO15693_STM_M24LR64R stTag, FedmIscReader reader)
        {
            this.isoTag = isoTag;
            this.stTag = stTag;
            this.reader = reader;
        }

        public string Uid => isoTag.Uid;
        public bool ResetToReady() => isoTag.ResetToReady();
        public byte GetLastISOErrorCode() => isoTag.GetLastISOErrorCode();
        public uint Read(byte blockAddress, out byte[] data) => isoTag.Read(blockAddress, out data);
        public uint Write(byte blockAddress, byte[] data) => isoTag.Write(blockAddress, data);

        public bool PresentPasswordNo1(uint password)
        {
            int result = stTag.PresentPassword(1, password);
            if (result != (int)FeigResult.SUCCESS)
            {
                logger.Debug("Presenting password 1 failed: " + reader.GetErrorText(result));
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// An ST25DV tag, recognised by its UID: ST's manufacturer code 02 and an ST25DV product code.
    /// </summary>
    public class ST25DV__KC
    {
        private static readonly string[] productCodes = { "24", "25", "26", "27" };
        private readonly TH_ISO15693_STM tag;

        public ST25DV__KC(TH_ISO15693_STM tag)
        {
            this.tag = tag;
        }

        public static bool MatchesProductCode(string uid)
        {
            return uid.StartsWith("E002") && Array.IndexOf(productCodes, uid.Substring(4, 2)) >= 0;
        }

        public bool PresentPasswordNo1(uint password)
        {
            return tag.PresentPassword(1, password) == (int)FeigResult.SUCCESS;
        }
    }

    /// <summary>
    /// Unlocks an ST25DV tag for writing by presenting password 1, derived from the UID. Reading
    /// needs no password.
    /// </summary>
    class St25DVPreparer : ITagPreparer
    {
        /// <summary>Block 1 is written back unchanged to test for write access.</summary>
        private const byte accessCheckBlock = 1;

        private readonly I_ISOTag tag;
        private readonly IGeneralTagPrepareHelper prepareHelper;
        private readonly Func<uint, bool> presentPassword;

        public St25DVPreparer(I_ISOTag tag, IGeneralTagPrepareHelper prepareHelper, Func<uint, bool> presentPassword)
        {
            this.tag = tag;
            this.prepareHelper = prepareHelper;
            this.presentPassword = presentPassword;
        }

        public bool PrepareRead()
        {
            return true;
        }

        public bool PrepareWrite()
        {
            return prepareHelper.Prepare(CheckWriteAccess, Unlock);
        }

        private bool CheckWriteAccess()
        {
            if (tag.Read(accessCheckBlock, out var block) != (uint)FeigResult.SUCCESS)
            {
                return false;
            }
            return tag.Write(accessCheckBlock, block) == (uint)FeigResult.SUCCESS;
        }

        private bool Unlock()
        {
            return tag.ResetToReady() && presentPassword(NFCUnlockKeyConverter.GetUnlockKey(tag.Uid));
        }
    }

    /// <summary>
    /// M24LR tags are unlocked the same way, through the password call of their own handler.
    /// </summary>
    class Stm24LrPreparer : St25DVPreparer
    {
        public Stm24LrPreparer(I_ISOTag tag, IGeneralTagPrepareHelper prepareHelper, Func<uint, bool> presentPassword)
            : base(tag, prepareHelper, presentPassword)
        {
        }
    }
}
