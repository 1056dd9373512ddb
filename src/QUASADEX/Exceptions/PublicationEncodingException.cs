using System;
using QUASADEX.Interfaces;
namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class PublicationEncodingException : Exception, IGeneralException
    {
        /// <exclude/>
        public PublicationEncodingException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
