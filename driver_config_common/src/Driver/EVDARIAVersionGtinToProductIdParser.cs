namespace driver_config_common.src.Driver
{
    public static class EVDARIAVersionGtinToProductIdParser
    {
        /// <summary>
        /// The gtin argument is ignored, so every input gives the same ID.
        /// </summary>
        public static uint ToProductId(long gtin)
        {
            // We hardcore this parser because it's only used for EVDARIA and the
            // ID for the EVDARIA included config is ALWAYS 582909

            return 582909;
        }
    }
}
