/*
 * Turns raw ISO 15693 tags into IElvotraTag objects, picking the wrapper and preparer by tag type
 * and UID. The first matching branch wins: an M24LR64R, then an STM tag whose UID matches the
 * ST25DV product code, then the Infineon UID prefix. A tag matching none of these is left out of
 * the list. Each tag gets its own GeneralTagPrepareHelper.
 */
using driver_config_common.src.DriverInterfaces.NFC.Bootstrappers;
using FEDM.Core.TagHandler;
using System.Collections.Generic;
using ISOTag = driver_config_common.src.DriverInterfaces.NFC.ISOTag;

namespace driver_config_common.src.DriverInterfaces.NFC
{
    public class ElvotraTagFactory
    {
        private IBootstrapperFactory bs_factory;

        public ElvotraTagFactory(IBootstrapperFactory bootstrapperFactory)
        {
            this.bs_factory = bootstrapperFactory;
        }

        public List<IElvotraTag> CreateTags(IEnumerable<TH_ISO15693> in_tags, OBID.FedmIscReader reader)
        {
            List<IElvotraTag> tags = new List<IElvotraTag>();
            foreach (var in_tag in in_tags)
            {
                var tag = new ISOTag(in_tag);
                var prepareHelper = new GeneralTagPrepareHelper();

                if (in_tag is TH_ISO15693_STM_M24LR64R m24r_tag)
                {
                    // Reads and writes go through the ST wrapper. The preparer gets the plain
                    // ISOTag together with the wrapper's password method.
                    var st_tag = new ST_ISOTag(new ISOTag(m24r_tag), m24r_tag, reader);
                    var preparer = new Stm24LrPreparer(tag, prepareHelper, st_tag.PresentPasswordNo1);
                    var elvotraTag = new ElvotraTag(st_tag, bs_factory, preparer);
                    tags.Add(elvotraTag);
                }
                else if (in_tag is TH_ISO15693_STM st25 &&
                    ST25DV__KC.MatchesProductCode(tag.Uid))
                {
                    var st25_wrapper = new ST25DV__KC(st25);
                    // The lambda forwards the unlock key to the ST25DV wrapper, so the preparer
                    // needs no reference to the wrapper type.
                    var preparer = new St25DVPreparer(tag, prepareHelper, (uint key) => st25_wrapper.PresentPasswordNo1(key));
                    var elvotraTag = new ElvotraTag(tag, bs_factory, preparer);
                    tags.Add(elvotraTag);
                }
                else if (tag.Uid.StartsWith(ElvotraInfineonTag.CompatibleUidStart))
                {
                    // The branch condition repeats the constructor's UID check, so
                    // IncompatibleTagException is not expected here.
                    var infineon_tag = new ElvotraInfineonTag(tag, new InfineonTagPreparer(tag, prepareHelper));
                    tags.Add(infineon_tag);
                }
            }
            return tags;
        }
    }
}
