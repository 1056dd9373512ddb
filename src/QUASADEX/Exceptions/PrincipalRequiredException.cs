using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class PrincipalRequiredException : Exception, IGeneralException
    {
        /// <exclude/>
        public PrincipalRequiredException( string message )
            : base( message )
        {
        }
    }
}
