namespace QUASADEX.Commands
{
    /// <summary>
    /// Base of the messages that sessions send each other, with their senders and recipients.
    /// </summary>
    public abstract class CommandMessage
    {
    }
}
