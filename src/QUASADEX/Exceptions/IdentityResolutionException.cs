using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class IdentityResolutionException : Exception, IGeneralException
    {
        /// <exclude/>
        public IdentityResolutionException( string message )
            : base( message )
        {
        }

        /// <exclude/>
        public IdentityResolutionException( string message, Exception inner ) :
            base( message, inner )
        {
        }
    }
}
