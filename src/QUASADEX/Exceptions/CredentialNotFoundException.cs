using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a credential could not be produced when required.
    /// </summary>
    public class CredentialNotFoundException : Exception, IGeneralException
    {
        /// <summary>
        /// Carries only a message; no inner exception can be attached.
        /// </summary>
        public CredentialNotFoundException( string message )
            : base( message )
        {
        }
    }
}
