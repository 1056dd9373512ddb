namespace DRATAVEL.Data
{
    /// <summary>
    /// Kinds of repository.
    /// </summary>
    public enum RepositoryKind
    {
        Standard = 0,
        Distributed = 1,
        ConsensusNetwork = 2
    }
}
