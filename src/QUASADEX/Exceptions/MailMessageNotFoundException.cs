using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class MailMessageNotFoundException : MailBoxException, IGeneralException
    {
        /// <exclude/>
        public MailMessageNotFoundException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
