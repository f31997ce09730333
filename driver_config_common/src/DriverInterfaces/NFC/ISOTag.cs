/*
 * Adapts a Feig TH_ISO15693 tag to I_ISOTag with single-block operations of 4 bytes. Raw Feig
 * status codes are passed through, and callers compare them with FeigResult.SUCCESS.
 */
using FEDM.Core.TagHandler;
using NLog;

namespace driver_config_common.src.DriverInterfaces.NFC
{
    public class ISOTag : I_ISOTag
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        TH_ISO15693 tag;
        static uint blockSize = 4; //NFC bytes per bank

        public ISOTag(TH_ISO15693 t)
        {
            this.tag = t;
        }

        /// <summary>
        /// Queried from the underlying tag on every access rather than stored.
        /// </summary>
        public string Uid { get { return tag.GetIDD(); } }

        public bool ResetToReady()
        {
            bool success = tag.ResetToReady() == (uint)FeigResult.SUCCESS;
            if (!success)
            {
                logger.Debug($"resetAndPresentPassword failed: reset not succesful");
            }
            return success;
        }

        public byte GetLastISOErrorCode()
        {
            return tag.GetLastISOErrorCode();
        }

        public uint Read(byte blockAddress, out byte[] data)
        {
            // Reads exactly one block. The returned block count is discarded, and the status code
            // alone reports success.
            return tag.ReadMultipleBlocks(blockAddress, 1, out uint _, out data);

        }

        public uint Write(byte blockAddress, byte[] data)
        {
            return tag.WriteMultipleBlocks(blockAddress, 1, blockSize, data);
        }

        public int GetBlockSecurityStatus(uint block_index, out byte[] blockSecurityStatus)
        {
            return tag.GetMultipleBlockSecurityStatus(block_index, 1, out blockSecurityStatus);
        }
    }
}
