namespace driver_config_common.src.DriverInterfaces.NFC
{
    /// <summary>
    /// Performs no actions on tag read/write
    /// </summary>
    class FileTagPreparer : ITagPreparer
    {
        /// <summary>
        /// Always reports success, so tag code runs without any unlock step.
        /// </summary>
        public bool PrepareRead()
        {
            return true;
        }

        public bool PrepareWrite()
        {
            return true;
        }
    }
}
