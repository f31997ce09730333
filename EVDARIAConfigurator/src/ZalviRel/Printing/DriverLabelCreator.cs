/*
 * Builds the Label for one programmed driver from the chosen mode's configuration, the user's free
 * texts and the serial number.
 */
using ZalviRel.Printing;
using NLog;
using System;
using System.Collections.Generic;

#nullable enable

namespace ZalviRel.Printing
{
    internal class DriverLabelCreator : IDriverLabelCreator
    {
        public DriverLabelCreator(IModeConfigCurrentLabelSniffer modeCurrentSniffer)
        {
            this.modeCurrentSniffer = modeCurrentSniffer;
        }

        public Label GenerateLabel(
            driver_config_common.src.Driver.DriverMode mode, 
            Dictionary<driver_config_common.src.Driver.DriverMode, Dictionary<driver_config_common.src.Driver.GroupInstance, driver_config_common.src.Driver.Config.IInstanceConfig>> config, 
            LabelSettings labelSettings,
            ulong serial)
        {
            // The date is today's local date as zero-padded day.month.year. config[mode] throws
            // KeyNotFoundException when mode is missing, and a null current from the sniffer
            // passes into the label unchanged.
            var label = new Label(
                DateTime.Now.ToString("dd.MM.yyyy"),
                modeCurrentSniffer.GetCurrent(config[mode]),
                serial,
                labelSettings.FreeText1,
                labelSettings.FreeText2
                );
            return label;
        }

        private readonly IModeConfigCurrentLabelSniffer modeCurrentSniffer;
    }
}
