namespace DRATAVEL.Data
{
    /// <summary>
    /// Entity a replication read selects; the procedures receive the name.
    /// </summary>
    public enum ReplicationEntityKind
    {
        Catalog = 0,
        Key = 1
    }
}
