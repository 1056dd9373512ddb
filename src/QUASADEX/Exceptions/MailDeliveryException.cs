using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Indicates that a mail delivery operation failed. 
    /// </summary>
    public class MailDeliveryException : Exception, IGeneralException
    {
        /// <exclude />
        public MailDeliveryException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
