using System;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class MailRecipientUnresolvedException : Exception
    {
        /// <exclude/>
        public MailRecipientUnresolvedException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
