namespace DRATAVEL.Data
{
    /// <summary>
    /// Repository configuration actions; the configuration procedure receives the name.
    /// </summary>
    public enum ConfigurationAction
    {
        Replace = 0,
        RepositoryLocationSet = 1,
        RepositoryOwnerSet = 2,
        SetStorageKey = 3
    }
}
