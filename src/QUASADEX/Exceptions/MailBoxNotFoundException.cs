using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class MailBoxNotFoundException : MailBoxException, IGeneralException
    {
        /// <exclude/>
        public MailBoxNotFoundException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
