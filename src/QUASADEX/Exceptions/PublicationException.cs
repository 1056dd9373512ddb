using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Base class for publication exceptions. 
    /// </summary>
    public class PublicationException : Exception, IGeneralException
    {
        /// <exclude/>
        public PublicationException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
