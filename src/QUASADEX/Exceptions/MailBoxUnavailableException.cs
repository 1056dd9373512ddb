using System;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    public class MailBoxUnavailableException : MailBoxException
    {
        /// <exclude />
        public MailBoxUnavailableException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
