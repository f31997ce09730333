/*
 * Raw frame transport for DALI; DaliPortHelper pairs each Send with one Recv.
 */
using System;
using driver_config_common.src.DriverInterfaces.DALI;

namespace driver_config_common.Ports
{
    public interface ICompatibleDaliPort: ICompatiblePort, IDisposable
    {
        void Send(byte[] bytes);
        /// <summary>
        /// DaliPortHelper treats null as no reply and retries.
        /// </summary>
        byte[] Recv();

        event DaliActivityCallback DaliTransactionHappened;
    }
}
