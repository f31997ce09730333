/*
 * Derives a ChannelLabelCurrentValue from a single mode's configuration, where each
 * IInstanceConfig is keyed by its GroupInstance.
 */
using System.Collections.Generic;
using driver_config_common.src.Driver;
using driver_config_common.src.Driver.Config;
using ZalviRel.UI;
using NLog;

namespace ZalviRel.Printing
{
    internal interface IModeConfigCurrentLabelSniffer
    {
        ChannelLabelCurrentValue GetCurrent(
            Dictionary<GroupInstance, IInstanceConfig> modeConfig
        );
    }
}
