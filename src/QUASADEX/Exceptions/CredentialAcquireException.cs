using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a credential could not be produced when required.
    /// </summary>
    public class CredentialAcquireException : Exception, IGeneralException
    {
        /// <summary>
        /// Has an optional inner exception for the failure underneath.
        /// </summary>
        public CredentialAcquireException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
