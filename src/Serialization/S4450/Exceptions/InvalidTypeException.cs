/*
 * Exception raised by SerializationTagMap.GetDescriptor(Type) for a type that the type-set does
 * not map; it can also be created without a message.
 */
using System;

namespace Serialization.S4450.Exceptions
{
    public class InvalidTypeException : Exception
    {
        public InvalidTypeException()
        {
        }
        public InvalidTypeException(string message) : base(message)
        {
        }
    }
}
