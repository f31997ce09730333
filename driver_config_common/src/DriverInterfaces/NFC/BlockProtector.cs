using System.Collections.Generic;
using System.Linq;

namespace driver_config_common.src.DriverInterfaces.NFC
{	
    public class BlockProtector
    {
        public BlockProtector()
        {

        }
        /// <summary>
        /// BEWARE: ST Legacy doesn't have hard lock area separation, so skip blocks will not read the previous value.!<br></br>
        /// Should be used to only to calculate blocks that need to be hard lock safe.
        /// </summary>
        private static IEnumerable<uint> ST_Legacy_to_skip = Enumerable.Range(9, 32).Select(a => (uint)a).Concat(new[] { 0u });

        /// <summary>
        /// Returns the block indices that must not be written. A null legacy flag on ST is treated
        /// as legacy.
        /// </summary>
        public uint[] GetReadOnly(bool is_st, bool? is_st_legacy)
        {
            if (!is_st)
            {
                //just the two:
                return new uint[] { InfineonTagPreparer.accessCode1Bank, InfineonTagPreparer.accessCode2Bank };
            }
            else
            {
                if (is_st_legacy == false)
                    return new uint[] { 0u };
                else
                    return ST_Legacy_to_skip.ToArray();
            }
        }
    }
}
