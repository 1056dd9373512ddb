using System;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class KeyStoreAccessException : Exception
    {
        /// <exclude/>
        public KeyStoreAccessException( string message )
            : base( message )
        {
        }
    }
}
