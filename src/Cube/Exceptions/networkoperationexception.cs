/*
 * Exception with a message and an optional inner exception passed straight to the base.
 */
using System;

namespace Cube.Exceptions
{
    public class NetworkOperationException : Exception
    {
        public NetworkOperationException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }
}
