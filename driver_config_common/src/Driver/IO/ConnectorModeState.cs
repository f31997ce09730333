/*
 * Two-state result for whether a connector mode is compatible.
 */
namespace driver_config_common.src.Driver.IO
{
    public enum ConnectorModeState
    {
        Compatible,
        Incompatible
    }
}
