/*
 * Exception type that carries only a message, passed straight to the base Exception.
 */
using System;

namespace driver_config_common.src.Driver.IO
{
    public class NoValueFoundException : Exception
    {
        public NoValueFoundException(string m) : base(m)
        {

        }
    }
}
