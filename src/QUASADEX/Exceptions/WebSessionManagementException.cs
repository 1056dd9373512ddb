/*
 * Exception built from a message alone, so its InnerException is null.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class WebSessionManagementException : Exception
    {
        public WebSessionManagementException(string message): base(message)
        { }
    }
}
