/*
 * Carries a message and an optional inner exception and implements IGeneralException; the empty
 * constructor body adds no state.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class MailAccessException : Exception, IGeneralException
    {
        /// <exclude />
        public  MailAccessException( string message, Exception inner = null )
            :base( message , inner )
        {
            
        }
    }
}
