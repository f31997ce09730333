/*
 * Finds the label current for a whole mode by asking the instance sniffer about each group
 * instance's variables in turn and keeping the first non-null answer.
 */
using ZalviRel.Printing;
using System.Collections.Generic;
using System.Linq;
using driver_config_common.src.Driver;
using driver_config_common.src.Driver.Config;

namespace ZalviRel.Printing
{
    /// <summary>
    /// Class to fetch the current from mode config
    /// </summary>
    internal class ModeConfigCurrentLabelSniffer : IModeConfigCurrentLabelSniffer
    {
        public ModeConfigCurrentLabelSniffer(IInstanceLabelCurrentSniffer instanceCurrentSniffer)
        {
            this.instanceCurrentSniffer = instanceCurrentSniffer;
        }

        // Fetch the current using ChannelLabelCurrentValue
        public ChannelLabelCurrentValue GetCurrent(Dictionary<GroupInstance, IInstanceConfig> modeConfig)
        {
            // Instances are visited in the dictionary's enumeration order. An empty mode config,
            // or one where no instance matches, returns null.
            foreach (var instance in modeConfig.Keys)
            {
                var current = instanceCurrentSniffer.GetCurrent(modeConfig[instance].AsDictionary);
                if (current != null)
                {
                    return current;
                }
            }
            return null;
        }

        private readonly IInstanceLabelCurrentSniffer instanceCurrentSniffer;
    }
}
