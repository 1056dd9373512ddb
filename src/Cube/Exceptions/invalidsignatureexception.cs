using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Thrown by a SessionKeyReceiver if the provided signature is invalid.
    /// </summary>
    [Serializable]
    public class InvalidSignatureException : SignatureException
    {
        /// <summary>
        /// Initializes a new instance of the InvalidSignatureException class.
        /// </summary>
        public InvalidSignatureException(string message)
            :base(message)
        {
        }
    }
}
