using System;
using Communication.Interfaces;

namespace Communication.Server.DAV
{
    /// <summary>
    /// A DAV request that ends with an HTTP status other than success, for example 404 for a
    /// missing object or 423 for a locked one; the server answers with that status.
    /// </summary>
    public class DAVException : Exception, IHttpExceptionStatus
    {
        public int Status { get; }

        public DAVException(int status)
            : this(status, "E4327-30: DAV request failed with status " + status + ".", null)
        {
        }

        public DAVException(int status, string message, Exception inner = null)
            : base(message, inner)
        {
            Status = status;
        }
    }
}
