using System;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class RemoteKeyStoreException : Exception
    {
        /// <exclude/>
        public RemoteKeyStoreException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
