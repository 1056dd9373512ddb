using System;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Specifies that the cryptogram data is invalid.
    /// </summary>
    public class EncryptionCryptogramException : Exception
    {
        /// <summary>
        /// The inner exception may be null.
        /// </summary>
        public EncryptionCryptogramException( string message, Exception inner = null ) : base( message, inner )
        {
        }
    }
}
