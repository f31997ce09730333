/*
 * Exception that carries a ConfigurationLoadError, exposed through the read-only Error property,
 * so callers can inspect it.
 */
using System;

namespace driver_config_common.src.Driver.Config
{
    public class ConfigurationLoadFailedException : Exception
    {
        public ConfigurationLoadError Error { get; }


        public ConfigurationLoadFailedException(ConfigurationLoadError error)
        {
            Error = error;
        }
    }
}
