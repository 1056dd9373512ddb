using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Base class for all domain controller exceptions.
    /// </summary>
    public abstract class DomainException : Exception, IGeneralException
    {
        /// <summary>
        /// Creates an instance with a given message.
        /// </summary>
        protected DomainException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
