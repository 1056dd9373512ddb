using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when local NameSpaceProvider root isn't set.
    /// </summary>
    public class NamespaceRootNotSetException : Exception, IGeneralException
    {
        /// <summary>
        /// Carries only a message and no inner exception.
        /// </summary>
        public NamespaceRootNotSetException( string message )
            : base( message )
        {
        }
    }
}
