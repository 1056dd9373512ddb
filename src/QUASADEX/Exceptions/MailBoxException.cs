using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class MailBoxException : Exception, IGeneralException
    {
        /// <exclude/>
        public MailBoxException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
