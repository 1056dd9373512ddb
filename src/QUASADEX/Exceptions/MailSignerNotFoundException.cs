using System;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a delegate has been asked to sign a MIME message on behalf of a sender, but the sender could not be resolved in
    /// context of the sign request.
    /// </summary>
    public class MailSignerNotFoundException : Exception
    {
        /// <exclude />
        public  MailSignerNotFoundException( string message, Exception inner = null )
            :base(message, inner)
        {
        }
    }
}
