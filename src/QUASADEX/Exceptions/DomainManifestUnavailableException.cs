using System;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a domain manifest could not be retrieved by a catalog from the domain.
    /// </summary>
    public class DomainManifestUnavailableException : DomainException
    {
        /// <summary>
        /// Through DomainException it is an IGeneralException; the inner exception is optional.
        /// </summary>
        public DomainManifestUnavailableException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
