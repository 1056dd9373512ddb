namespace QUASADEX.Commands.Mail.Parameters
{
    /// <summary>
    /// Parameters of creating a mail message.
    /// </summary>
    public class MailMessageCreateParameters
    {
    }
}
