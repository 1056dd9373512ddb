namespace QUASADEX.Commands.Mail
{
    /// <summary>
    /// Parameters of creating a mail message.
    /// </summary>
    public class MailMessageCreateParameters
    {
    }
}
