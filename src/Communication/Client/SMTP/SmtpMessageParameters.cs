namespace Communication.Client.SMTP
{
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Mail;

    /// <summary>
    /// One message to send: the envelope sender and recipients, and the message itself as its
    /// RFC 5322 text.
    /// </summary>
    public class SmtpMessageParameters
    {
        public MailAddress Sender;
        public readonly List<MailAddress> Recipients = new List<MailAddress>();
        public Stream Content;
    }
}
