using System;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class DomainManifestWebSearchException : Exception
    {
        /// <exclude/>
        public DomainManifestWebSearchException( string message, Exception inner = null ) : 
            base( message, inner )
        {
        }
    }
}
