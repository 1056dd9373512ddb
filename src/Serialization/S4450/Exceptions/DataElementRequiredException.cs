/*
 * Exception that carries a caller-supplied message, passed unchanged to Exception.
 */
using System;

namespace Serialization.S4450.Exceptions
{
    public class DataElementRequiredException : Exception
    {
        public DataElementRequiredException(string message) : base(message)
        {
        }
    }
}
