namespace BRIVOTEC.Consensus.Messages
{
    /// <summary>
    /// Progress of a node's synchronization with this node.
    /// </summary>
    public enum SynchronizationState
    {
        NotStarted,
        Pending,
        Completed
    }
}
