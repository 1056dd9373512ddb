/*
 * Exception raised by SerializationTagMap.GetDescriptor(int) when a tag has no descriptor.
 */
using System;

namespace Serialization.S4450.Exceptions
{
    public class InvalidTagException : Exception
    {
        public InvalidTagException(string message) : base(message)
        {
        }
    }
}
