using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Thrown &when an operation is attempted that requires full access (private key) 
    /// the account; in other words when operations such as GetKeys that attempt to 
    /// modify the account state have to be conducted without adequate level of authorization.
    /// </summary>
    public class PrivateKeyRequiredException : Exception
    {
        /// <summary>
        /// Only the message is kept; no inner exception is kept.
        /// </summary>
        public PrivateKeyRequiredException(string message) : base(message)
        {
        }
    }
}
