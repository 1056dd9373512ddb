/*
 * Derives from Exception, not ArgumentException, so ArgumentException handlers miss it; one
 * constructor takes only a message, the other also takes an inner exception.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class MailArgumentException : Exception, IGeneralException
    {
        /// <exclude />
        public MailArgumentException( string message ) : 
            base( message )
        {
        }
        /// <exclude />
        public MailArgumentException( string message, Exception innerException ) :
            base( message, innerException )
        {}
    }
}
