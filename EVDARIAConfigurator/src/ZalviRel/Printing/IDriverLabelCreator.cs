/*
 * Builds a Label for one DriverMode from the full per-mode configuration, the label settings and
 * an unsigned 64-bit serial.
 */
using System.Collections.Generic;
using driver_config_common.src.Driver;
using driver_config_common.src.Driver.Config;
using ZalviRel.UI;
using NLog;

namespace ZalviRel.Printing
{
    internal interface IDriverLabelCreator
    {
        Label GenerateLabel(
            DriverMode mode, Dictionary<DriverMode, Dictionary<GroupInstance, IInstanceConfig>> config,
            LabelSettings labelSettings, ulong serial
        );
    }
}
