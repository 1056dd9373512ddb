/*
 * Attribute that holds an Optional flag and a serializer Type, both fixed when it is constructed;
 * the defaults are false and null.
 */
using System;

namespace Serialization.S4450
{
    public class SerializerFlagsAttribute : System.Attribute
    {
        public                          SerializerFlagsAttribute(bool optional = false, Type serializer = null)
        {
            Optional = optional;
            Serializer = serializer;
        }
        public bool                     Optional { get; }
        public Type                     Serializer { get; }
    }
}
