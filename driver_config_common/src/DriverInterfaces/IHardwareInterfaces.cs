/*
 * Bundles what an operation may talk to: DALI endpoints keyed by instance name and an NFC tag
 * buffer, and tests pass null for the one not in use.
 */
using driver_config_common.src.DriverInterfaces.DALI;
using driver_config_common.src.DriverInterfaces.NFC;
using System.Collections.Generic;

namespace driver_config_common.src.DriverInterfaces
{
    public interface IHardwareInterfaces
    {
        Dictionary<string, IDaliEndpoint> DaliEndpoints { get; }
        INFCBuffer Buffer { get; }
    }
}
