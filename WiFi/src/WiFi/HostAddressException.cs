/*
 * Declares an Exception subclass with a message constructor and a parameterless one, adding no
 * state of its own.
 */
using System;

namespace WiFi
{
    public class HostAddressException : Exception
    {
        public HostAddressException(String message)
            : base(message)
        {
        }

        public HostAddressException()
        {
        }
    }
}
