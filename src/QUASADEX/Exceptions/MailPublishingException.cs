using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    public class MailPublishingException : Exception, IGeneralException
    {
        /// <exclude />
        public  MailPublishingException( string message, Exception ex = null )
            :base(message, ex)
        {
        }
    }
}
