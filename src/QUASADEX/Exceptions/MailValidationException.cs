using System;
using System.Collections.Generic;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a mail element could not be validated.
    /// </summary>
    public class MailValidationException : AggregateException
    {
        /// <exclude />
        public MailValidationException( string message, IEnumerable<Exception> inner )
            : base( message, inner )
        {
        }
    }
}
