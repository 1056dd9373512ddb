/*
 * Exception subtype that carries only a message, with no extra data.
 */
using System;

namespace Cube.Exceptions
{
    public class ServiceUnavailableException : Exception
    {
        public ServiceUnavailableException(string message) : base(message) { }
    }
}
