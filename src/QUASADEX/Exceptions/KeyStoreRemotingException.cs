using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class KeyStoreRemotingException : Exception, IGeneralException
    {
        /// <exclude/>
        public KeyStoreRemotingException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
