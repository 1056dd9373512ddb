using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Exception thrown on serialization or deserialization errors.
    /// </summary>
    /// <remarks>
    /// Network serialization is used to convert message bodies to network
    /// byte formats or to convert such byte formats to message bodies.
    /// 
    /// The most common reason for this exception is parsing of an unknown
    /// message type.
    /// </remarks>
    [Serializable]
    public class NetworkSerializationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the NetworkSerializationException class.
        /// </summary>
        public NetworkSerializationException(string message, Exception inner = null)
            : base(message, inner)
        {            
        }
    }
}
