using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class IdentityRequiredException : Exception, IGeneralException
    {
        /// <exclude/>
        public IdentityRequiredException( string message )
            : base( message )
        {
        }
    }
}
