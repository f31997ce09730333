/*
 * NFC port contract that adds reading tags and switching the RF field on or off.
 */
using driver_config_common.src.DriverInterfaces.NFC;
using System;
using System.Collections.Generic;

namespace driver_config_common.Ports
{
    public interface IPortNFC : ICompatiblePort, IDisposable
    {
        List<IElvotraTag> GetElvotraTags();
        void SetRF(bool on);
    }
}
