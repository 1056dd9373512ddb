namespace QUASADEX.Interfaces
{
    /// <summary>
    /// What triggers a report of a conversation item.
    /// </summary>
    public enum ConversationItemTrigger
    {
    }
}
