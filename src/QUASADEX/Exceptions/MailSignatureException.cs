using System;
using System.Collections.Generic;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a MIME entity that has been serialized in a message as a signature part failed validation.
    /// </summary>
    public class MailSignatureException : AggregateException, IGeneralException
    {
        /// <exclude />
        public MailSignatureException( string message, IEnumerable<Exception> inner = null )
            : base( message, inner ?? new Exception[0] )
        {
        }
    }
}
