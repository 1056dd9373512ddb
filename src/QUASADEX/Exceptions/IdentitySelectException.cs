using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class IdentitySelectException : Exception, IGeneralException
    {
        /// <exclude/>
        public IdentitySelectException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
