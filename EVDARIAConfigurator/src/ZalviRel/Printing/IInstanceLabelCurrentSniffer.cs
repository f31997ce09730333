/*
 * Derives a ChannelLabelCurrentValue from a dictionary of untyped values keyed by name.
 */
using System.Collections.Generic;
using driver_config_common.src.Driver.Config;
using ZalviRel.UI;
using NLog;

namespace ZalviRel.Printing
{
    public interface IInstanceLabelCurrentSniffer
    {
        ChannelLabelCurrentValue GetCurrent(Dictionary<string, object> variables);
    }
}
