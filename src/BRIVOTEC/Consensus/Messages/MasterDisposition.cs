namespace BRIVOTEC.Consensus.Messages
{
    /// <summary>
    /// Whether a master list comes from the primary master or from a replica; sent as one byte
    /// in a MasterMessage.
    /// </summary>
    public enum MasterDisposition : byte
    {
        Unspecified,
        primary,
        replica
    }
}
