using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class NamespaceObjectExistsException : Exception, IGeneralException
    {
        /// <exclude/>
        public NamespaceObjectExistsException( string message, Exception inner = null ) : 
            base( message, inner )
        {
        }
    }
}
