using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Thrown by a SessionKeyReceiver if the provided signature is unusable.
    /// </summary>
    [Serializable]
    public class MalformedSignatureException : SignatureException
    {
        /// <summary>
        /// Initializes a new instance of the MalformedSignatureException class.
        /// </summary>
        public MalformedSignatureException(string message)
            :base(message)
        {
        }
    }
}
