using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a domain could not be acquired or lookup operations have encountered stackoverflow exception.
    /// </summary>
    public class DomainAcquisitionException : Exception, IGeneralException
    {
        /// <summary>
        /// Not derived from DomainException, so a handler for DomainException will not catch it.
        /// </summary>
        public DomainAcquisitionException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
