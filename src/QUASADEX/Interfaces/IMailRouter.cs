namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Routes mail messages to their recipients.
    /// </summary>
    public interface IMailRouter
    {
    }
}
