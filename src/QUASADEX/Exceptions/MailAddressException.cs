/*
 * Has two constructors, one taking only a message and one taking a message and an inner exception,
 * both forwarding to Exception; implements IGeneralException.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class MailAddressException : Exception, IGeneralException
    {
        /// <exclude />
        public MailAddressException( string message )
            : base( message )
        {
        }

        /// <exclude />
        public MailAddressException( string message, Exception inner ) :
            base( message, inner )
        {
        }
    }
}
