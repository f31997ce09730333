/*
 * Supplies BatchSizeSettings from a single parameterless call that takes no input from the caller.
 */
using System.Windows;
using ZalviRel.UI;
using Microsoft.Win32;
using driver_config_common.src.Driver;

namespace ZalviRel.UI
{
    internal interface IBatchSizeSettingsProvider
    {
        BatchSizeSettings PopupBatchSizeSettings();
    }
}
