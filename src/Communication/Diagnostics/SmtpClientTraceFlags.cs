namespace Communication.Diagnostics
{
    /// <summary>
    /// Trace switches of the SMTP client, checked with ClassTrace.IsTraceEnabled(typeof(...)).
    /// </summary>
    public class SmtpClientTraceFlag
    {
    }
    public class SmtpClientEventsTraceFlag : SmtpClientTraceFlag
    {
    }
    public class SmtpClientIOTraceFlag : SmtpClientTraceFlag
    {
    }
}
