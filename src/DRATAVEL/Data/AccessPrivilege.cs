namespace DRATAVEL.Data
{
    /// <summary>
    /// Access privileges; values are stored.
    /// </summary>
    public enum AccessPrivilege
    {
        Unspecified = 0,
        Read = 1,
        Write = 2,
        Owner = 3,
        Create = 4,
        AddClients = 5,
        AddGroups = 6,
        Administrator = 7
    }
}
