namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A signature of a conversation entry.
    /// </summary>
    public interface IConversationSignature
    {
    }
}
