namespace Communication.Client.SMTP
{
    using System;

    public class SmtpClientException : Exception
    {
        public SmtpClientException(string message) : base(message) { }
        public SmtpClientException(string message, Exception inner) : base(message, inner) { }
    }
}
