/*
 * Carries a message and an optional inner exception; unlike IdentityOpenException, it does not
 * implement IGeneralException.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class IdentityInformationInquiryException : Exception
    {
        public IdentityInformationInquiryException( string message, Exception inner = null ) : 
            base( message, inner )
        {
        }
    }
}
