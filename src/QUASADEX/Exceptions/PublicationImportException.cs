using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class PublicationImportException : Exception, IGeneralException
    {
        /// <exclude/>
        public PublicationImportException( string message ) :
            base( message )
        {
        }
    }
}
