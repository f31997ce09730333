/*
 * Thrown by the ElvotraInfineonTag constructor when the UID lacks the required prefix.
 */
using System;

namespace driver_config_common.src.DriverInterfaces.NFC
{
    public class IncompatibleTagException : Exception
    {
        public IncompatibleTagException(string m) :base(m)
        {
        }
    }
}
