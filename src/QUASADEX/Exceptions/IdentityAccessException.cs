using System;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class IdentityAccessException : Exception
    {
        /// <exclude/>
        public IdentityAccessException( string message )
            : base( message )
        {
        }
    }
}
