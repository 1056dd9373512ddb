/*
 * Exception that carries only a message, with no inner exception.
 */
using System;

namespace Cube.Exceptions
{
    public class CubeMarkException : Exception
    {
        public CubeMarkException(string message)
            : base(message)
        { 
        }
    }
}
