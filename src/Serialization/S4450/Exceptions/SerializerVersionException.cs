/*
 * Exception that can be created either with no message or with a caller-supplied message.
 */
using System;

namespace Serialization.S4450.Exceptions
{
    public class SerializerVersionException : Exception
    {
        public SerializerVersionException() : base()
        {
        }
        public SerializerVersionException(string message) : base(message)
        {
        }
    }
}
