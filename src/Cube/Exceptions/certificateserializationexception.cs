using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Error in deserialization or serialization of node service certificates.
    /// </summary>
    public class CertificateSerializationException : Exception
    {
        /// <summary>
        /// Raised by the certificate serializer on a version or purpose mismatch.
        /// </summary>
        public CertificateSerializationException(string message)
            : base(message)
        {
        }
    }
}
