namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the conversation commands of an execution target.
    /// </summary>
    public interface IConversationController
    {
    }
}
