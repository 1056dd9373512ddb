using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Error in validation of node service certificates.
    /// </summary>
    public class CertificateValidationException : Exception
    {
        /// <summary>
        /// The inner exception is optional and may be null.
        /// </summary>
        public CertificateValidationException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }
}
