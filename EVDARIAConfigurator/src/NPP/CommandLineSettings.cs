namespace NPP
{
    public class CommandLineSettings
    {
        /// <summary>
        /// Missing file yields ERROR_FILE_NOT_FOUND; unparsable content yields
        /// ERROR_ILLEGAL_CONFIGURATION_FILE.
        /// </summary>
        public string ConfigFilePath { get; set; }

        // If enabled, uploading will repeat again
        public bool ScanningModeRequested { get; set; }

        public bool UpdateOnlyRequested { get; set; }
    }
}
