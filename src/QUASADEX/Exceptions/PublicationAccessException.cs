using System;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when an operation to modify or access the publication has failed. 
    /// </summary>
    public class PublicationAccessException : PublicationException
    {
        /// <exclude/>
        public PublicationAccessException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
