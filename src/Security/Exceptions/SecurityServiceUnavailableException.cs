/*
 * An exception that carries only a message, thrown when a required security service is
 * unavailable.
 */
using System;

namespace Security.Exceptions
{

    public class SecurityServiceUnavailableException : Exception
    {
        public SecurityServiceUnavailableException(string message) : base(message)
        {
        }
    }
}
