/*
 * Exception that carries a caller-supplied message, passed unchanged to Exception.
 */
using System;

namespace Serialization.S4450.Exceptions
{
    public class DataElementTypeException : Exception
    {
        public DataElementTypeException(string message) : base(message)
        {
        }
    }
}
