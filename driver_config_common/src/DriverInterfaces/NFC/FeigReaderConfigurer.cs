using FEDM.Core;
using NLog;

namespace driver_config_common.src.DriverInterfaces.NFC
{
    /// <summary>
    /// Wraps a reader module and pushes the time-slot and operating-mode settings into its
    /// configuration, then applies them in one step.
    /// </summary>
    public class FeigReaderConfigurer
    {
        private readonly ReaderModule rm;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public FeigReaderConfigurer(ReaderModule m)
        {
            rm = m;
        }

        

        /// <summary>
        ///     Encapsulating settings modifications to the Reader
        ///     Not all settings must be modifiable; some are given default values to optimize the local setup, and should not be changed unless needed
        /// </summary>
        /// <returns>false implies break</returns>
        public bool ConfigureReader()
        {
            // The full configuration must be read first so that only the two parameters below
            // change and the rest is written back as it was.
            int config_read = rm.ICfg.ReadCompleteConfiguration(true);
            if (config_read != (int)FeigResult.SUCCESS)
            {
                logger.Error("Couldn't read complete reader config, got error: " + rm.GetStatusText(config_read));
                return false;
            }

            // Setter failures are only traced, not returned; success is decided solely by the
            // apply result below.
            SetNumberOfTimeSlots();
            SetReaderMode();
            // Anything other than CHANGED or NO_CHANGE is treated as a failure, so the caller is
            // told to stop.
            int config_modified = rm.ICfg.ApplyConfiguration(true);
            if (config_modified == (int)ConfigChange.CHANGED)
            {
                logger.Trace("Reader configuration succesfully modified and written");
            }
            else if (config_modified == (int)ConfigChange.NO_CHANGE)
            {
                logger.Trace("Reader configuration already valid");
            }
            else
            {
                logger.Error($"Couldn't set complete reader config, got error num {config_modified}: {rm.GetStatusText(config_modified)}");
                return false;
            }
            return true;
        }


        /// <summary>
        ///     Modification of Module Operating Mode
        /// </summary>
        private void SetReaderMode()
        {
            // The tags are ISO/15693 transponders, so the reader is put in that mode.
            byte mode = 1; // GPIO = 0; ISO/15693 = 1; ISO/14443 = 2; FuseNet = 3; Initiator = 4
            int mode_modified = rm.ICfg.SetConfigPara("OperatingMode.Mode", mode, true);
            if (mode_modified < 0)
            {
                logger.Trace("Setting reader mode failed with code {}: {}", mode_modified, rm.GetStatusText(mode_modified));
                return;
            }
            logger.Trace("Reader mode set command accepted with code {}", mode_modified);
        }


        /// <summary>
        ///     Modification of global number of time slots to 1 for ISO/15693 protocol
        /// </summary>
        private void SetNumberOfTimeSlots()
        {
            int num_timeslots_set = rm.ICfg.SetConfigPara("Transponder.HF.ISO_15693.Anticollision.NoOfTimeslots", (byte)1, true);
            if (num_timeslots_set < 0)
            {
                logger.Trace("Setting number of ISO15693 timeslots failed with code {}: {}", num_timeslots_set, rm.GetStatusText(num_timeslots_set));
                return;
            }
            logger.Trace("Set number of ISO15693 timeslots command accepted with code {}", num_timeslots_set);
        }
    }
}
