namespace DRATAVEL.Data
{
    /// <summary>
    /// Repository permissions; values are stored.
    /// </summary>
    public enum PermissionLevel
    {
        None = 0,
        Read = 1,
        Write = 2,
        Attach = 3,
        ATTACH_SIGN = 4,
        AddClients = 5,
        AddHostedUsers = 6,
        AddGroups = 7,
        AddGroupMembers = 8,
        Administrator = 9,
        All = 10
    }
}
