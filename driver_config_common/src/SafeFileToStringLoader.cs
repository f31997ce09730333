/*
 * Reads a whole text file and reports failure as a ConfigurationLoadError instead of throwing,
 * returning either an error with null data or no error with the file text.
 */
using driver_config_common.src.Driver.Config;
using NLog;
using System;
using System.IO;

namespace driver_config_common.src
{
    public class SafeFileToStringLoader
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();



        public static (ConfigurationLoadError?, string) LoadFile(string filename)
            {

            string fileData;
            try
            {
                fileData = File.ReadAllText(filename);
            }
            catch (FileNotFoundException)
            {
                return (ConfigurationLoadError.FileNotFound, null);
            }
            catch (Exception e)
            {
                // Any other read failure is logged and still reported as FileNotFound, so callers
                // see one error kind for every failed read.
                logger.Error(e);
                return (ConfigurationLoadError.FileNotFound, null);
            }

            if (fileData == null)
            {
                logger.Error("Read configuration string was null");
                return (ConfigurationLoadError.FileNotFound, null);
            }

            return (null, fileData);
        }
    }
}
