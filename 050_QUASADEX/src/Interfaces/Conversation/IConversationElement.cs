namespace QUASADEX.Interfaces.Conversation
{
    /// <summary>
    /// An element of a conversation publication.
    /// </summary>
    public interface IConversationElement
    {
    }
}
