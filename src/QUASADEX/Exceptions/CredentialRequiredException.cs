using System;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class CredentialRequiredException : Exception
    {
        /// <exclude/>
        public CredentialRequiredException( string message )
            : base( message )
        {
        }
    }
}
