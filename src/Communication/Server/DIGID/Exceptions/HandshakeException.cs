/*
 * Message-only exception that adds no fields and passes no inner exception.
 */
using System;

namespace Communication.Server.DIGID.Exceptions
{
    public class HandshakeException : Exception
    {
        public HandshakeException (string message) : base(message)
        {
            return;
        }
    }
}
