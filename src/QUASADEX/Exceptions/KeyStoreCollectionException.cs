using System;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    public class KeyStoreCollectionException : Exception
    {
        /// <exclude />
        public KeyStoreCollectionException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
