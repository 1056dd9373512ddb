namespace DRATAVEL.Data
{
    /// <summary>
    /// Content events reported to the database.
    /// </summary>
    public enum ContentEventCode
    {
        Undefined = 0,
        Cleanup = 1,
        Installed = 2
    }
}
