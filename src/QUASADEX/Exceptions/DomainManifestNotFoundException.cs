using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a domain catalog was required but could not be resolved.
    /// </summary>
    public class DomainManifestNotFoundException : Exception, IGeneralException
    {
        /// <summary>
        /// Not derived from DomainException, and it carries only a message.
        /// </summary>
        public DomainManifestNotFoundException( string message ) : 
            base( message )
        {
        }
    }
}
