/*
 * Declares the single call the main window's view makes into its view model. The view reports that
 * its window has finished rendering, and MainWindowViewModel answers by starting its program and
 * device-description update checks on a background task.
 */
using driver_config_common.src.Driver;
using driver_config_common.src.Driver.Features;
using driver_config_common.src.Driver.IO.InfineonNLM;
using driver_config_common.src.DriverInterfaces.NFC;
using ZalviRel;
using ZalviRel.Printing;
using ZalviRel.UI;
using NLog;
using System.Collections.Immutable;
using System.IO.Ports;
using System.Windows;
using System.Windows.Threading;
using System.Speech.Synthesis;
using System.Media;
using driver_config_common.src.Driver.IO;
using driver_config_common.src.Driver.Config;
using ZalviRel.ViewModels;

namespace NPP
{
    internal interface IMainVMToView
    {
        /// <summary>
        /// The view calls this once its window has finished rendering.
        /// </summary>
        void WindowRenderingComplete(); //from View to VM
    }
}
