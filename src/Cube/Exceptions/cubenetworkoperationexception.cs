/*
 * Exception with a message and an optional inner exception kept as its cause.
 */
using System;

namespace Cube.Exceptions
{
    public class CubeNetworkOperationException : Exception
    {
        public CubeNetworkOperationException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }
}
