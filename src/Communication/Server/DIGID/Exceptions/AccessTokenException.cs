/*
 * Exception that carries only a message, with no inner exception or extra data.
 */
using System;

namespace Communication.Server.DIGID.Exceptions
{
    public class AccessTokenException : Exception
    {
        public AccessTokenException (string message) : base(message)
        {
            return;
        }
    }
}
