using System;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a HTML publication could be transformed or validated successfully.
    /// </summary>
    public class PublicationHtmlException : Exception
    {
        /// <exclude/>
        public PublicationHtmlException( string message, Exception ex )
            : base( message, ex )
        {
        }
    }
}
