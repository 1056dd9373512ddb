/*
 * Exception with a message and an optional inner cause, which defaults to null when omitted.
 */
using System;
using Common;

namespace Communication.Server.DIGID.Exceptions
{
    public class DigitalIdentityClientException : Exception
    {
        public DigitalIdentityClientException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }
}
