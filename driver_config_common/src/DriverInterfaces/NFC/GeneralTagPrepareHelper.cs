/*
 * Runs the shared unlock sequence for tag preparers. It calls check_access, and only if that fails
 * it calls gain_access, logging each outcome. Any exception from either delegate is logged and
 * turned into false, so callers see only a bool.
 */
using driver_config_common.Ports;
using FEDM.Core;
using NLog;
using System;

namespace driver_config_common.src.DriverInterfaces.NFC
{
    class GeneralTagPrepareHelper : IGeneralTagPrepareHelper
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public bool Prepare(Func<bool> check_access, Func<bool> gain_access)
        {
            logger.Debug("Preparing tag for r/w");
            try
            {
                // If access is already available, gain_access is never called, so no unlock
                // attempt touches the tag.
                if (check_access())
                {
                    logger.Debug("Unlock Succesful: Memory wasn't locked");
                    return true;
                }

                logger.Debug("Memory found to be locked...");
                bool gainSuccess = gain_access();
                if (!gainSuccess)
                {
                    logger.Debug("Unlock Unsuccesful");
                }
                else
                {
                    logger.Debug("Unlock Succesful");
                }
                return gainSuccess;
            }
            catch (FeException e)
            {
                // Feig exceptions are logged through PortNFC. Control then falls through to the
                // final return false.
                PortNFC.LogFeigExceptions(e);
                logger.Info("Unlock Unsuccesful");
            }
            catch (Exception e) // this should not be necessary, because all exceptions should originate from Feig
            {
                logger.Info(e);
                logger.Info("Unlock Unsuccesful");
            }

            return false;
        }
    }
}
