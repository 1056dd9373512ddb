namespace QUASADEX.Interfaces.Internal
{
    /// <summary>
    /// A domain state that queues storage requests.
    /// </summary>
    public interface IQueueStorage
    {
    }
}
