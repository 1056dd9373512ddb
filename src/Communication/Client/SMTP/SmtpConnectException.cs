namespace Communication.Client.SMTP
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The connection ended before it was ready; carries the errors the client met on the way.
    /// </summary>
    public class SmtpConnectException : SmtpClientException
    {
        public readonly IEnumerable<Exception> Errors;

        public SmtpConnectException(string message, IEnumerable<Exception> errors)
            : base(message, errors?.FirstOrDefault())
        {
            Errors = errors?.ToList() ?? new List<Exception>();
        }
    }
}
