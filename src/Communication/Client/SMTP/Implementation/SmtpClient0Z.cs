/*
 * Adds only an empty protected constructor to the layers below.
 */
namespace Communication.Client.SMTP.Implementation
{
    public abstract class SmtpClient0Z : SmtpClient06Validation
    {
        protected SmtpClient0Z() { }
    }
}
