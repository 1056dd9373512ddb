using System;
using System.Collections.Generic;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// <para>Thrown when a mail message transmission fails.</para>
    /// </summary>
    public class MailTransmissionException : AggregateException, IGeneralException
    {
        /// <exclude />
        public  MailTransmissionException( string message ) : 
            base( message )
        {
        }

        /// <exclude />
        public MailTransmissionException( string message, IEnumerable<Exception> innerExceptions ) : 
            base( message, innerExceptions )
        {
        }
    }
}
