using System;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when all domain content providers were accessed but failed to supply a domain resolution within
    /// the given timeout period.
    /// </summary>
    public class DomainResolutionTimeoutException : Exception
    {
        /// <summary>
        /// Carries only a message and no inner exception.
        /// </summary>
        public DomainResolutionTimeoutException( string message )
            : base( message )
        {
        }
    }
}
