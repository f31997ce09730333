/*
 * Bundles the string-keyed DALI endpoints and the NFC buffer passed to the constructor into one
 * read-only holder; both are stored as given, so the caller shares the same dictionary.
 */
using driver_config_common.src.DriverInterfaces.DALI;
using driver_config_common.src.DriverInterfaces.NFC;
using System.Collections.Generic;

namespace driver_config_common.src.DriverInterfaces
{
    public class HardwareInterfaces : IHardwareInterfaces
    {
        public Dictionary<string, IDaliEndpoint> DaliEndpoints { get; }

        public INFCBuffer Buffer { get; }

        public HardwareInterfaces(Dictionary<string, IDaliEndpoint> eps, INFCBuffer buffer)
        {
            DaliEndpoints = eps;
            Buffer = buffer;
        }
    }
}
