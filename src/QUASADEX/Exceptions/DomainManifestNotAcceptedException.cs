using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a domain manifest was received but the contextual domain status prohibited the use of it. 
    /// </summary>
    public class DomainManifestNotAcceptedException : Exception, IGeneralException
    {
        /// <summary>
        /// Not derived from DomainException even though it is about a domain; the inner exception
        /// is optional.
        /// </summary>
        public  DomainManifestNotAcceptedException( string message, Exception inner = null )
            : base( message, inner )
        {

        }
    }
}
